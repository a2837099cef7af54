namespace Halfling.Gui
{
	/// <summary>
	/// Which edge of its parent's remaining space a docked widget sticks to.
	/// </summary>
	public enum DockMode
	{
		None,
		Left,
		Right,
		Top,
		Bottom,
		Fill,

		#region Alternate names
		DockedLeft = Left,
		DockedRight = Right,
		DockedTop = Top,
		DockedBottom = Bottom,
		DockedFill = Fill,
		Client = Fill,
		Header = Top,
		FillTop = Top,
		Anchored = None,
		#endregion
	}
}
