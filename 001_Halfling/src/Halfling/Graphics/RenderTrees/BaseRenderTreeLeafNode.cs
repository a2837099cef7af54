using System;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// Base of the leaf nodes of a render tree: enabled state, parent link and the batching events.
	/// </summary>
	public abstract class BaseRenderTreeLeafNode<TSelf> : IRenderTreeLeafNode
		where TSelf : BaseRenderTreeLeafNode<TSelf>
	{
		#region Fields

		private bool p_isEnabled = true;
		private IRenderTreeInternalNode p_parent;
		private Action e_batchingInvalidated;
		private Action<IRenderTreeLeafNode> e_batchDataChanged;

		#endregion

		#region Events

		public event Action BatchingInvalidated
		{
			add { e_batchingInvalidated += value; }
			remove { e_batchingInvalidated -= value; }
		}

		public event Action<IRenderTreeLeafNode> BatchDataChanged
		{
			add { e_batchDataChanged += value; }
			remove { e_batchDataChanged -= value; }
		}

		#endregion

		#region Properties

		/// <summary>False if the node is not drawn.</summary>
		public bool IsEnabled
		{
			get { return p_isEnabled; }
			set
			{
				if (value != p_isEnabled)
				{
					p_isEnabled = value;
					e_batchingInvalidated?.Invoke();
				}
			}
		}

		/// <summary>A name for debugging; <see cref="ToString"/> returns it when set.</summary>
		public string Name { get; set; }

		/// <summary>The node this node is in, or null.</summary>
		public IRenderTreeInternalNode Parent
		{
			get { return p_parent; }
			set
			{
				if (p_parent != null && value != null) throw new InvalidOperationException("The render tree node already has a parent.");
				p_parent = value;
			}
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			return Name ?? base.ToString();
		}

		public abstract TSelf Clone();

		protected abstract void DrawDynamic(GraphicsManager gfx, Color vertexColorScale);

		protected abstract Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings);

		protected abstract IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds);

		/// <summary>Tells cached batches holding this node to rebuild.</summary>
		protected void InvokeBatchingInvalidated()
		{
			e_batchingInvalidated?.Invoke();
		}

		/// <summary>Tells batches holding this node that its data changed.</summary>
		protected void InvokeBatchDataChanged()
		{
			e_batchDataChanged?.Invoke(this);
		}

		void IRenderTreeLeafNode.DrawDynamic(GraphicsManager gfx, Color colorScale)
		{
			DrawDynamic(gfx, colorScale);
		}

		Rect? IRenderTreeLeafNode.GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			return GetBounds(renderSettings);
		}

		IRenderBatch IRenderTreeLeafNode.CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
		{
			return CreateRenderBatch(gfx, renderSettings, preComputedBounds);
		}

		IRenderTreeNode ICloneable<IRenderTreeNode>.Clone()
		{
			return Clone();
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
