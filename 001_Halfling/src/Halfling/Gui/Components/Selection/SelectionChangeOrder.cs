namespace Halfling.Gui.Components.Selection
{
	/// <summary>
	/// Order of the events when selecting one widget deselects another.
	/// </summary>
	public enum SelectionChangeOrder
	{
		DeselectThenSelect,
		SelectThenDeselect,
	}
}
