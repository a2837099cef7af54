/*
 * Holds the CircleRenderer's state: a quad buffer, a recompute flag that starts set, and drawing
 * settings with defaults of white colors, 32 quads and a full arc.
 */
namespace Halfling.Graphics
{
	// State of the CircleRenderer whose members are in Halfling/Graphics/CircleRenderer.cs.
	public partial class CircleRenderer
	{
		#region Fields

		private GraphicsArray<Quad> _quads;
		private bool _needsRecomputeQuads = true;
		private Color p_innerVertexColor = Color.White;
		private Color p_outerVertexColor = Color.White;
		private Halfling.Geometry.Rect p_uvRect;
		private int p_quadCount = 32;
		private Halfling.Geometry.Arc p_arc = Halfling.Geometry.Arc.ThreeSixty;
		private float p_z;

		#endregion
	}
}
