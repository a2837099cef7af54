using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// Delegated Leaf Render Nodes are equal to Dynamic Leaf Rendere Nodes in that both
	/// are used for custom rendering, but this object allows the user to use a
	/// delegate function (similar to an event) to perform the specific rendering tasks.
	/// </summary>
	public class DelegatedRenderNode :
		BaseDynamicOnlyRenderTreeLeafNode<DelegatedRenderNode>
	{
		private Matrix p_transform = Matrix.Identity;
		private Color p_colorScale = Color.White;

		/// <summary>
		/// The Callback to use when this object is drawn during the Dynamic pass
		/// </summary>
		public DrawDynamicCallback Callback { get; set; }

		/// <summary>
		/// The bounds of this node.
		/// </summary>
		public Rect? Bounds { get; set; }

		/// <summary>
		/// The Clipping Rect to apply when this node is drawn.
		/// </summary>
		public Rect? Clipper { get; set; }

		/// <summary>
		/// The Transformation Matrix to apply when this node is drawn.
		/// </summary>
		public Matrix Transform
		{
			get { return p_transform; }
			set { p_transform = value; }
		}

		/// <summary>
		/// The Color Scale to apply when this node is drawn.
		/// </summary>
		public Color ColorScale
		{
			get { return p_colorScale; }
			set { p_colorScale = value; }
		}

		/// <summary>
		/// Make a new instance of this object. Callback is required.
		/// </summary>
		/// <param name="callback">Callback to assign.</param>
		public DelegatedRenderNode(DrawDynamicCallback callback)
		{
			Callback = callback;
		}

		/// <summary>
		/// Make a clone of this object with the same callback.
		/// </summary>
		/// <returns>A clone of this object.</returns>
		public override DelegatedRenderNode Clone()
		{
			return new DelegatedRenderNode(Callback);
		}

		/// <summary>
		/// Perform the dynamic rendering step.
		/// </summary>
		/// <param name="gfx">The graphics manager performing the rendering.</param>
		/// <param name="vertexColorScale">The color scale passed down from the parent.</param>
		protected override void DrawDynamic(GraphicsManager gfx, Color vertexColorScale)
		{
			if (Callback == null)
				return;

			var world = gfx.Transform;
			var clipper = gfx.Clipper;

			gfx.Transform *= Transform;

			if (Clipper != null)
			{
				IntRect iClipper = (IntRect)gfx.Transform.TransformRect(Clipper.Value);
				gfx.Clipper = clipper.HasValue ? (clipper.Value.FindIntersection(iClipper) ?? IntRect.Zero) : iClipper;
			}

			Callback(gfx, vertexColorScale * ColorScale);

			gfx.Transform = world;
			gfx.Clipper = clipper;
		}
	}
}
