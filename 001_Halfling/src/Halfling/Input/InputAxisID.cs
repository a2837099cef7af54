namespace Halfling.Input
{
	/// <summary>
	/// Every float axis the input manager can monitor.
	/// </summary>
	public enum InputAxisID
	{
		MouseXVelocity,
		MouseYVelocity,
		MouseWheelVelocity,
	}
}
