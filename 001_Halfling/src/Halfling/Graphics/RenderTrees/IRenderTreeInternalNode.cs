using System.Collections.Generic;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// A render tree node with children, drawn with its own transform, clipper and color scale on top of its parent's.
	/// </summary>
	public interface IRenderTreeInternalNode : IRenderTreeNode, IList<IRenderTreeNode>
	{
		/// <summary>Static nodes are batched once and redrawn from the batches; dynamic ones are drawn node by node.</summary>
		RenderPerformanceMode PerformanceMode { get; }

		/// <summary>This node's own transform, clipper and color scale.</summary>
		void GetRenderSettings(out RenderTreeRoot.InternalRenderSettings renderSettings);

		/// <summary>The children list itself (not a copy), for fast traversal.</summary>
		List<IRenderTreeNode> GetChildren();
	}
}
