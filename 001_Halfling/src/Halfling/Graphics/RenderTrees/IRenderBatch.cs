using System;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// Geometry of several leaf nodes, prepared to be drawn in one go.
	/// </summary>
	public interface IRenderBatch : IDisposable
	{
		void Draw(GraphicsManager gfx);

		/// <summary>Adds the node to this batch if it can be drawn with it; false if not.</summary>
		bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds);

		/// <summary>True if something with the given bounds may be drawn after this batch (nothing in the batch overlaps it).</summary>
		bool CanRenderAfter(Rect rect);
	}
}
