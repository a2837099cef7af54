/*
 * Lists the arrangements a layout box can use; the region at the end only adds alias names that
 * share a primary member's value, so Fill and Relayout both equal Stretched.
 */
namespace Halfling.Gui
{
	/// <summary>
	/// How a layout box arranges its children.
	/// </summary>
	public enum LayoutMode
	{
		None,
		Absolute,
		Docking,
		Stretched,
		Tiled,
		TiledVertical,
		Vertical,
		VerticalTight,
		Horizontal,
		Centered,
		Sticky,
		Grid,

		#region Alternate names
		Manual = None,
		Free = Absolute,
		FreePosition = Absolute,
		AbsoluteXY = Absolute,
		Reposition = Absolute,
		Relayout = Stretched,
		Docked = Docking,
		Fill = Stretched,
		StretchedGrid = Grid,
		VerticalStack = Vertical,
		VerticalColumn = Vertical,
		VBox = Vertical,
		TopToBottom = Vertical,
		LinearFromTop = Vertical,
		VerticalCenterTop = Vertical,
		HBox = Horizontal,
		LeftToRight = Horizontal,
		#endregion
	}
}
