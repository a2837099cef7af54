namespace Halfling.Graphics.Static
{
	/// <summary>
	/// Simple fallback implementation of <see cref="IRenderBatch"/> in cases where the simplest approach available is needed.
	/// </summary>
	/// <typeparam name="TNode">The specific type of the contained nodes.</typeparam>
	public class FallbackRenderBatch<TNode> : BaseRenderBatch<TNode>
		where TNode : class, IRenderTreeLeafNode
	{
		/// <inheritdoc />
		public override void Draw(Renderer ren)
		{
			for (int i = 0; i < this.Count; i++)
			{
				this[i].Draw(ren);
			}
		}

		/// <inheritdoc />
		public override bool CanBatch(IRenderTreeLeafNode node)
		{
			return node is TNode;
		}

		/// <inheritdoc />
		protected override void OnInsertNode(int index, TNode node) { }

		/// <inheritdoc />
		protected override void OnUpdateNode(int index, TNode newNode) { }

		/// <inheritdoc />
		protected override void OnRemoveNode(int index) { }
		/// <inheritdoc />
		protected override void DisposeNodeData() { }
	}
}
