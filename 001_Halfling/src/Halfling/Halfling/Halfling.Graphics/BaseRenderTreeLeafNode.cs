using Halfling.Geometry;
using System;
using System.Collections.Generic;

namespace Halfling.Graphics.Static
{
	/// <summary>
	/// <para>Base class for all renderable leaf nodes in the render tree and contains common behavior for subclasses.</para>
	/// <para>A single instance of this type <em>may</em> be able to hold more than one leaf node.</para>
	/// </summary>
	public abstract class BaseRenderTreeLeafNode<TSelf> : IRenderTreeLeafNode, ICloneable<IRenderTreeNode>
		where TSelf : BaseRenderTreeLeafNode<TSelf>
	{
		private bool _alreadyInvokedBatchingInvalidated;
		private bool p_enabled = true;
		private Action p_batchingInvalidated;
		private Action<IRenderTreeLeafNode> p_batchDataChanged;
		private Rect? p_bounds;

		event Action IRenderTreeNode.BatchingInvalidated
		{
			add { this.p_batchingInvalidated += value; }
			remove { this.p_batchingInvalidated -= value; }
		}

		event Action<IRenderTreeLeafNode> IRenderTreeLeafNode.BatchDataChanged
		{
			add { this.p_batchDataChanged += value; }
			remove { this.p_batchDataChanged -= value; }
		}

		/// <summary>
		/// Creates an <see cref="IRenderBatch"/> instance for batching purposes.
		/// </summary>
		/// <param name="ren"> The <see cref="Renderer"/> that will be the target.</param>
		/// <returns> A new <see cref="IRenderBatch"/> instance, used for batching this node.</returns>
		public abstract IRenderBatch CreateRenderBatch(Renderer ren);

		/// <summary>
		/// Create a new node <b>and the entire tree of leaf nodes it contains</b> that is a copy of this node,
		///  including all the information contained in this node.
		/// </summary>
		/// <returns> A perfect clone of this node.</returns>
		public abstract TSelf Clone();

		/// <summary>
		/// <para> Called when a renderable should actually draw itself on the given batcher. </para>
		/// </summary>
		/// <param name="ren"> The <see cref="Renderer"/> to draw on.</param>
		protected abstract void DrawNode(Renderer ren);

		/// <inheritdoc />
		public Rect? Bounds
		{
			get { return this.p_bounds; }
			protected set
			{
				if (value != this.p_bounds)
				{
					this.p_bounds = value;
					this.InvokeBatchingInvalidated();
				}
			}
		}

		/// <inheritdoc />
		public bool Enabled
		{
			get { return this.p_enabled; }
			set
			{
				if (value != this.p_enabled)
				{
					this.p_enabled = value;
					this.InvokeBatchingInvalidated(true);
				}
			}
		}

		/// <inheritdoc />
		public void Draw(Renderer ren)
		{
			if (this.Enabled)
			{
				this.DrawNode(ren);
			}
		}

		/// <inheritdoc />
		void IRenderTreeNode.OnRebatched()
		{
			this._alreadyInvokedBatchingInvalidated = false;
		}

		/// <inheritdoc />
		IEnumerable<IRenderTreeLeafNode> IRenderTreeNode.GetAllLeafNodes()
		{
			if (this.Enabled)
			{
				yield return this;
			}
		}

		/// <inheritdoc />
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <inheritdoc />
		IRenderTreeNode ICloneable<IRenderTreeNode>.Clone()
		{
			return this.Clone();
		}

		private void InvokeBatchingInvalidated(bool evenIfDisabled)
		{
			if (this.Enabled || evenIfDisabled)
			{
				if (!this._alreadyInvokedBatchingInvalidated)
				{
					if (this.p_batchingInvalidated != null)
					{
						this.p_batchingInvalidated();
					}
					this._alreadyInvokedBatchingInvalidated = true;
				}
			}
		}

		/// <summary>
		/// Invoked to set the flag indicating the batching data about this node have been invalidated.
		/// </summary>
		protected void InvokeBatchingInvalidated()
		{
			this.InvokeBatchingInvalidated(false);
		}

		/// <summary>
		/// Invoked to set the flag indicating the data the rendering data about this node have been invalidated.
		/// </summary>
		protected void InvokeBatchDataChanged()
		{
			if (this.p_batchDataChanged != null)
			{
				this.p_batchDataChanged(this);
			}
		}
	}
}
