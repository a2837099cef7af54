namespace Halfling.Input
{
	/// <summary>
	/// Every two-dimensional integer axis the input manager can monitor.
	/// </summary>
	public enum InputInt2AxisID
	{
		CursorLocation,
		Cursor = CursorLocation,
	}
}
