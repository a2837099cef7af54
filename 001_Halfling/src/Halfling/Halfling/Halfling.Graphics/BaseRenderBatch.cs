using System;
using System.Collections.Generic;

namespace Halfling.Graphics.Static
{
	/// <summary>
	/// Base class for all types of <see cref="IRenderBatch"/> and contains common behavior for subclasses.
	/// </summary>
	/// <typeparam name="TNode">The specific type of the contained nodes.</typeparam>
	public abstract class BaseRenderBatch<TNode> : Halfling.Collections.ListBase<IRenderTreeLeafNode>, IRenderBatch
		where TNode : class, IRenderTreeLeafNode
	{
		private readonly List<TNode> _nodes = new List<TNode>();

		/// <inheritdoc />
		public override int Count
		{
			get { return this._nodes.Count; }
		}

		/// <inheritdoc />
		public sealed override IRenderTreeLeafNode this[int index]
		{
			get { return this._nodes[index]; }
			set
			{
				if (value == null) { throw new ArgumentNullException("value"); }
				var oldNode = this._nodes[index];
				var node = (TNode)value;
				if (!object.Equals(node, oldNode))
				{
					oldNode.BatchDataChanged -= this.OnNodeDataChanged;
					this._nodes[index] = node;
					node.BatchDataChanged += this.OnNodeDataChanged;
					this.OnUpdateNode(index, node);
				}
			}
		}

		/// <inheritdoc />
		public abstract void Draw(Renderer ren);

		/// <inheritdoc />
		public abstract bool CanBatch(IRenderTreeLeafNode node);

		/// <inheritdoc />
		public void Dispose()
		{
			this.Clear();
			this.DisposeNodeData();
		}

		/// <inheritdoc />
		public sealed override void Insert(int index, IRenderTreeLeafNode node)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			var t_node = (TNode)node;
			this._nodes.Insert(index, t_node);
			this.OnInsertNode(index, t_node);
			t_node.BatchDataChanged += this.OnNodeDataChanged;
		}

		/// <inheritdoc />
		public sealed override void RemoveAt(int index)
		{
			var node = this._nodes[index];
			node.BatchDataChanged -= this.OnNodeDataChanged;
			this._nodes.RemoveAt(index);
			this.OnRemoveNode(index);
		}

		/// <inheritdoc />
		public override void Clear()
		{
			for (int i = this._nodes.Count - 1; i >= 0; i--)
			{
				this.RemoveAt(i);
			}
		}

		/// <summary>
		/// Called when a node is inserted into this batch.
		/// </summary>
		/// <param name="index">The index of the inserted node.</param>
		/// <param name="node">The node that was inserted.</param>
		protected abstract void OnInsertNode(int index, TNode node);

		/// <summary>
		/// Called when the data of a node is changed.
		/// </summary>
		/// <param name="index">The index of the updated node.</param>
		/// <param name="node">The updated node.</param>
		protected abstract void OnUpdateNode(int index, TNode node);

		/// <summary>
		/// Called when a node is removed from this batch.
		/// </summary>
		/// <param name="index">The index of the removed node.</param>
		protected abstract void OnRemoveNode(int index);

		/// <summary>
		/// Called when the container of this batch is disposed.
		/// </summary>
		protected abstract void DisposeNodeData();

		private void OnNodeDataChanged(IRenderTreeLeafNode sender)
		{
			var node = (TNode)sender;
			for (int i = 0; i < this._nodes.Count; i++)
			{
				if (object.Equals(this._nodes[i], node))
				{
					this.OnUpdateNode(i, node);
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="IRenderTreeLeafNode"/> at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		protected TNode Get(int index)
		{
			return this._nodes[index];
		}
	}
}
