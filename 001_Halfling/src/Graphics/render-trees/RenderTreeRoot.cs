/*
 * Draws a tree of nodes each frame, either by walking it directly or, for internal nodes whose
 * PerformanceMode is Static, through a cached StaticSubTree that merges their leaves into prebuilt
 * render batches. DrawNode carries an InternalRenderSettings value (clipper, transform, color
 * scale) that internal nodes combine into, and leaves apply it to the GraphicsManager only when
 * needed. Static subtrees are kept in a dictionary keyed by their root node and are stamped with
 * the frame's mark number when drawn. After the walk, any subtree not stamped that frame is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	public partial class RenderTreeRoot : InternalNode, IDisposable
	{
		#region Constructors
		public RenderTreeRoot()
		{
			_staticSubTrees = new Dictionary<IRenderTreeInternalNode, StaticSubTree>();
			_curMarkNum = int.MinValue;
		}
		#endregion

		#region Methods
		public void Dispose()
		{
			foreach (var (_, subTree) in _staticSubTrees)
				subTree.Dispose();
			_disposed = true;
		}

		/// <summary>
		/// Draws the whole tree, then sweeps stale static subtrees. For example, a subtree drawn in
		/// the frame with mark N keeps MarkNumber N. If the next frame (mark N+1) no longer reaches
		/// it, its number differs and it is destroyed at the end of that Draw.
		/// </summary>
		public void Draw(GraphicsManager gfx)
		{
			Debug.Assert(!_disposed);
			if (gfx == null)
				throw new ArgumentNullException("gfx");
			
			List<IRenderTreeInternalNode> toRemove = null;
			using (gfx.PushTransform())
			using (gfx.PushClipper())
			{
				// The root starts from the graphics manager's current clipper, an identity
				// transform and a white color scale.
				InternalRenderSettings curRenderSettings = new InternalRenderSettings
				{
					Clipper = (Rect?)gfx.Clipper,
					Transform = Matrix.Identity,
					ColorScale = Color.White
				};
				bool renderSettingsDirty = false;
				DrawNode(gfx, this, ref curRenderSettings, ref renderSettingsDirty);
			}

			foreach (var (node, subTree) in _staticSubTrees)
			{
				if (subTree.MarkNumber != _curMarkNum)
				{
					if (toRemove == null)
						toRemove = new List<IRenderTreeInternalNode>();
					toRemove.Add(node);
				}
			}

			if (toRemove != null)
			{
				foreach (IRenderTreeInternalNode node in toRemove)
					DestroyStaticSubTree(node);
			}

			_curMarkNum++;
		}
		
		/// <summary>
		/// Recursively draws one node; a disabled node is skipped together with its whole subtree.
		/// The shared renderSettingsDirty flag records whether the GraphicsManager may no longer
		/// match curRenderSettings. Leaves apply the settings only when it is set, so a run of
		/// sibling leaves under one parent sets the state once.
		/// </summary>
		private void DrawNode(GraphicsManager gfx, IRenderTreeNode node, ref InternalRenderSettings curRenderSettings, ref bool renderSettingsDirty)
		{
			if (!node.IsEnabled)
				return;

			if (node is IRenderTreeInternalNode internalNode)
			{
				Debug.Assert(!(node is IRenderTreeLeafNode));

				// A static node draws through its cached subtree, which is created the first time
				// the node is seen. Its batches set the graphics transform and clipper themselves,
				// so the state is marked dirty afterwards.
				if (internalNode.PerformanceMode == RenderPerformanceMode.Static)
				{
					if (!_staticSubTrees.TryGetValue(internalNode, out StaticSubTree subTree))
						subTree = CreateStaticSubTree(internalNode);
					subTree.Draw(gfx, curRenderSettings);
					subTree.MarkNumber = _curMarkNum;
					renderSettingsDirty = true;
				}
				else
				{
					List<IRenderTreeNode> children = internalNode.GetChildren();
					int count = children.Count;
					if (count > 0)
					{
						// The parent's settings are saved and restored around the children, so
						// siblings never see each other's transform, clipper or color scale. Both
						// the push and the restore mark the graphics state dirty.
						InternalRenderSettings oldRenderSettings = curRenderSettings;
						internalNode.GetRenderSettings(out InternalRenderSettings newRenderSettings);
						PushRenderSettings(ref newRenderSettings, ref curRenderSettings);
						renderSettingsDirty = true;
						for (int i = 0; i < count; i++)
							DrawNode(gfx, children[i], ref curRenderSettings, ref renderSettingsDirty);
						curRenderSettings = oldRenderSettings;
						renderSettingsDirty = true;
					}
				}
			}
			else
			{
				IRenderTreeLeafNode leafNode = (IRenderTreeLeafNode)node;

				if (renderSettingsDirty)
				{
					curRenderSettings.ApplyTo(gfx);
					renderSettingsDirty = false;
				}
				leafNode.DrawDynamic(gfx, curRenderSettings.ColorScale);
			}
		}

		private StaticSubTree CreateStaticSubTree(IRenderTreeInternalNode subTreeRoot)
		{
			StaticSubTree subTree = new StaticSubTree(this, subTreeRoot);
			_staticSubTrees.Add(subTreeRoot, subTree);
			return subTree;
		}

		private void DestroyStaticSubTree(IRenderTreeInternalNode subTreeRoot)
		{
			StaticSubTree subTree = _staticSubTrees[subTreeRoot];
			_staticSubTrees.Remove(subTreeRoot);
			subTree.Dispose();
		}

		/// <summary>
		/// Combines a child's settings into the current ones: the current transform is multiplied
		/// by the child's, the child's clipper is mapped through that combined transform and
		/// intersected with the current clipper, and the color scales are multiplied. Clippers that
		/// do not overlap give Rect.Zero rather than null, since null means no clipping. A child
		/// with no clipper leaves the current clipper unchanged.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
		private static void PushRenderSettings(ref InternalRenderSettings newSettings, ref InternalRenderSettings ontoSettings)
		{
			ontoSettings.Transform *= newSettings.Transform;
			if (newSettings.Clipper != null)
			{
				Rect transformed = ontoSettings.Transform.TransformRect(newSettings.Clipper.Value);
				if (ontoSettings.Clipper != null)
					ontoSettings.Clipper = ontoSettings.Clipper.Value.FindIntersection(transformed) ?? Rect.Zero;
				else
					ontoSettings.Clipper = transformed;
			}
			ontoSettings.ColorScale *= newSettings.ColorScale;
		}
		#endregion

		#region StaticSubTree Class
		private partial class StaticSubTree : IDisposable
		{
			#region Constructors
			/// <summary>
			/// Starts dirty with no batches, so the first Draw builds them. The subscription lets
			/// any change reported by the subtree's nodes discard the batches through Invalidate.
			/// </summary>
			public StaticSubTree(RenderTreeRoot rtr, IRenderTreeInternalNode subTreeRoot)
			{
				_batches = new List<IRenderBatch>();
				_isDirty = true;

				Debug.Assert(subTreeRoot.PerformanceMode == RenderPerformanceMode.Static);

				_rtr = rtr;
				_subTreeRoot = subTreeRoot;
				_subTreeRoot.BatchingInvalidated += Invalidate;
			}
			#endregion

			#region Methods
			public void Dispose()
			{
				Invalidate();
				_subTreeRoot.BatchingInvalidated -= Invalidate;
			}

			/// <summary>
			/// Batches hold vertices already transformed and color-scaled with the settings they
			/// were built from, so different incoming settings force a full rebuild. Otherwise the
			/// cached batches are drawn in creation order.
			/// </summary>
			public void Draw(GraphicsManager gfx, InternalRenderSettings renderSettings)
			{
				if (!renderSettings.Equals(_prevRenderSettings))
				{
					_prevRenderSettings = renderSettings;
					Invalidate();
				}
				
				if (_isDirty)
				{
					CreateBatches(gfx, _subTreeRoot, ref renderSettings);
					_isDirty = false;
				}

				int count = _batches.Count;
				for (int i = 0; i < count; i++)
					_batches[i].Draw(gfx);
			}
			
			/// <summary>
			/// Walks the subtree in draw order, turning leaves into batches. Nested Static internal
			/// nodes are flattened into this subtree's batch list. A Dynamic internal node becomes
			/// one DynamicSubTreeBatch that holds the settings in effect at that point and draws
			/// its children live each frame.
			/// </summary>
			private void CreateBatches(GraphicsManager gfx, IRenderTreeNode node, ref InternalRenderSettings curRenderSettings)
			{
				if (!node.IsEnabled)
					return;

				if (node is IRenderTreeInternalNode internalNode)
				{
					Debug.Assert(!(node is IRenderTreeLeafNode));

					if (internalNode.PerformanceMode == RenderPerformanceMode.Dynamic)
					{
						DynamicSubTreeBatch batch = new DynamicSubTreeBatch(_rtr, internalNode, curRenderSettings);
						_batches.Add(batch);
					}
					else
					{
						List<IRenderTreeNode> children = internalNode.GetChildren();
						int count = children.Count;
						if (count > 0)
						{
							InternalRenderSettings oldRenderSettings = curRenderSettings;
							internalNode.GetRenderSettings(out InternalRenderSettings newRenderSettings);
							PushRenderSettings(ref newRenderSettings, ref curRenderSettings);
							for (int i = 0; i < count; i++)
								CreateBatches(gfx, children[i], ref curRenderSettings);
							curRenderSettings = oldRenderSettings;
						}
					}
				}
				else
				{
					IRenderTreeLeafNode leafNode = (IRenderTreeLeafNode)node;
					Rect? bounds = leafNode.GetBounds(curRenderSettings);

					if (!TryAddToExistingBatch(leafNode, ref curRenderSettings, bounds))
					{
						IRenderBatch batch = leafNode.CreateRenderBatch(gfx, curRenderSettings, bounds);
						_batches.Add(batch);
					}
				}
			}

			/// <summary>
			/// Looks for an earlier batch that can take the leaf, newest first. A batch that
			/// refuses the leaf may only be skipped if the leaf's bounds are known and overlap
			/// nothing in that batch. Otherwise merging into an older batch would change which
			/// content is drawn on top, so the search stops and the caller makes a new batch.
			/// </summary>
			private bool TryAddToExistingBatch(IRenderTreeLeafNode leafNode, ref InternalRenderSettings curRenderSettings, Rect? preComputedBounds)
			{
				int count = _batches.Count;
				if (count >= 1)
				{
					for (int i = count - 1; i >= 0; i--)
					{
						IRenderBatch batch = _batches[i];
						if (batch.TryAddToBatch(leafNode, curRenderSettings, preComputedBounds))
							return true;
						else
						{
							if (!preComputedBounds.HasValue || !batch.CanRenderAfter(preComputedBounds.Value))
								return false;
						}
					}
				}
				return false;
			}

			private void Invalidate()
			{
				int count = _batches.Count;
				for (int i = 0; i < count; i++)
					_batches[i].Dispose();
				_batches.Clear();
				_isDirty = true;
			}
			#endregion
		}
		#endregion

		#region DynamicSubTreeBatch Class
		private partial class DynamicSubTreeBatch : IRenderBatch
		{
			#region Constructors
			public DynamicSubTreeBatch(RenderTreeRoot rtr, IRenderTreeInternalNode subTreeRoot, InternalRenderSettings curRenderSettings)
			{
				Debug.Assert(subTreeRoot.PerformanceMode == RenderPerformanceMode.Dynamic);

				_rtr = rtr;
				_subTreeRoot = subTreeRoot;
				_curRenderSettings = curRenderSettings;
			}
			#endregion

			#region Methods
			public void Dispose()
			{ }

			/// <summary>
			/// The settings are forced onto the manager because earlier batches set the graphics
			/// transform and clipper to their own values. DrawNode restores the settings after any
			/// children, so the stored value is unchanged by each call.
			/// </summary>
			public void Draw(GraphicsManager gfx)
			{
				bool dirty = true;
				_rtr.DrawNode(gfx, _subTreeRoot, ref _curRenderSettings, ref dirty);
			}

			/// <summary>
			/// Refusing every leaf, together with CanRenderAfter returning false, stops
			/// TryAddToExistingBatch at this batch, so a dynamic subtree keeps its place in draw
			/// order.
			/// </summary>
			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				return false;
			}

			public bool CanRenderAfter(Rect rect)
			{
				return false;
			}
			#endregion
		}
		#endregion

		#region InternalRenderSettings Struct
		public partial struct InternalRenderSettings
		{
			[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
			public bool Equals(InternalRenderSettings other)
			{
				return Clipper.Equals(other.Clipper) && Transform.Equals(other.Transform) && ColorScale.Equals(other.ColorScale);
			}

			public override bool Equals(object obj)
			{
				if (obj is InternalRenderSettings)
					return Equals((InternalRenderSettings)obj);
				else
					return false;
			}

			public override int GetHashCode()
			{
				int hash = 17;
				hash = (hash * 23) + Clipper.GetHashCode();
				hash = (hash * 23) + Transform.GetHashCode();
				hash = (hash * 23) + ColorScale.GetHashCode();
				return hash;
			}

			[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
			public void ApplyTo(GraphicsManager gfx)
			{
				// The transform is applied on top of the manager's base transform rather than
				// replacing it.
				gfx.Clipper = (IntRect?)Clipper;
				gfx.Transform = gfx.BaseTransform * Transform;
			}

			[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
			public static bool operator ==(InternalRenderSettings left, InternalRenderSettings right)
			{
				return left.Equals(right);
			}

			[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
			public static bool operator !=(InternalRenderSettings left, InternalRenderSettings right)
			{
				return !left.Equals(right);
			}
		}
		#endregion
	}
}
