namespace Halfling.Gui.Components.DragAndDrop
{
	/// <summary>
	/// Decides whether a drop target takes what is dragged from a source widget.
	/// </summary>
	public delegate bool DragAndDropCondition(Widget source, object data);
}
