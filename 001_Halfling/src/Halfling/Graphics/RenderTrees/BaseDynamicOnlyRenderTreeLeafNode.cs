using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// Base of leaf nodes that are never batched: each draws itself every frame through <see cref="BaseRenderTreeLeafNode{TSelf}.DrawDynamic"/>,
	/// with the transform, clipper and color scale of its place in the tree.
	/// </summary>
	public abstract class BaseDynamicOnlyRenderTreeLeafNode<TSelf> : BaseRenderTreeLeafNode<TSelf>
		where TSelf : BaseDynamicOnlyRenderTreeLeafNode<TSelf>
	{
		#region Methods

		/// <summary>
		/// Gets the bounds of the node under the given render settings; null (the default) means unknown, so nothing
		/// is drawn after it in the same batch.
		/// </summary>
		protected override Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			return null;
		}

		protected override IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
		{
			return new DynamicOnlyBatch(this, renderSettings);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// A batch of exactly one dynamic-only node.
		/// </summary>
		private sealed class DynamicOnlyBatch : IRenderBatch
		{
			private readonly IRenderTreeLeafNode _node;
			private readonly RenderTreeRoot.InternalRenderSettings _renderSettings;

			public DynamicOnlyBatch(IRenderTreeLeafNode node, RenderTreeRoot.InternalRenderSettings renderSettings)
			{
				_node = node;
				_renderSettings = renderSettings;
			}

			public void Draw(GraphicsManager gfx)
			{
				_renderSettings.ApplyTo(gfx);
				_node.DrawDynamic(gfx, _renderSettings.ColorScale);
			}

			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				return false;
			}

			public bool CanRenderAfter(Rect rect)
			{
				return false;
			}

			public void Dispose()
			{
			}
		}

		#endregion
	}

	/// <summary>
	/// Draws a node during the dynamic pass, with the color scale passed down from its parents.
	/// </summary>
	public delegate void DrawDynamicCallback(GraphicsManager gfx, Color vertexColorScale);
}
