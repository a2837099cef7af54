namespace Halfling.Input
{
	/// <summary>
	/// Every two-dimensional float axis the input manager can monitor.
	/// </summary>
	public enum Input2AxisID
	{
		MouseVelocity,
		Magnitude = MouseVelocity,
	}
}
