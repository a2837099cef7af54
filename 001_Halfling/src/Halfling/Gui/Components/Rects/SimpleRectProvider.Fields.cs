using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	// State of the rect provider whose members are in Lib/Gui/Components/Rects/ScreenRects.cs.
	public partial class SimpleRectProvider
	{
		private Rect _screenRect;
		private readonly object _sender;
	}
}
