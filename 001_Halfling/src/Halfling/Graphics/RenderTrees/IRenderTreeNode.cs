using System;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// A node of a render tree: an internal node (children with a transform, clipper and color) or a leaf that draws.
	/// </summary>
	public interface IRenderTreeNode : ICloneable<IRenderTreeNode>
	{
		/// <summary>Raised when cached batches that contain this node must be rebuilt.</summary>
		event Action BatchingInvalidated;

		/// <summary>False if the node (and everything below it) is not drawn.</summary>
		bool IsEnabled { get; }

		/// <summary>The node this node is in, or null.</summary>
		IRenderTreeInternalNode Parent { get; set; }
	}
}
