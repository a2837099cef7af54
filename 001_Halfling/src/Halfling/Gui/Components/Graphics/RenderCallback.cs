using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// Draws the contents of a <see cref="WidgetDelegatedRenderer"/>: the rect in pixels, the same rect in UI units, and
	/// the color scale passed down from the parents.
	/// </summary>
	public delegate void RenderCallback(GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Color colorScale);
}
