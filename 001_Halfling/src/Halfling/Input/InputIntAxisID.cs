namespace Halfling.Input
{
	/// <summary>
	/// Every integer axis the input manager can monitor.
	/// </summary>
	public enum InputIntAxisID
	{
		CursorXLocation,
		CursorYLocation,
	}
}
