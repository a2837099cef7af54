using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	// State of the rect provider whose members are in Halfling/Halfling/Gui/Components/Rects/ScaledRectProvider.cs.
	public partial class ScaledRectProvider
	{
		private readonly SimpleRectProvider _srp;
		private IRectProvider p_rectProvider;
		private Vector2D p_scale;
	}
}
