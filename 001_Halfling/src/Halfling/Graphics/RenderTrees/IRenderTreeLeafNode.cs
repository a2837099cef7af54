using System;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// A render tree node that draws geometry.
	/// </summary>
	public interface IRenderTreeLeafNode : IRenderTreeNode
	{
		/// <summary>Raised when the node's geometry changed but batches that hold it can be updated in place.</summary>
		event Action<IRenderTreeLeafNode> BatchDataChanged;

		/// <summary>The screen bounds of what the node draws under the given settings (null: unknown).</summary>
		Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings);

		/// <summary>Creates a batch that holds this node (and can take compatible nodes drawn after it).</summary>
		IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds);

		/// <summary>Draws the node now, with the graphics manager's current transform and clipper.</summary>
		void DrawDynamic(GraphicsManager gfx, Color colorScale);
	}
}
