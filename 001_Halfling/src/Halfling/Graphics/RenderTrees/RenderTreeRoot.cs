/*
 * Draws a tree of render nodes into a GraphicsManager by walking it depth-first. Each branch
 * builds up a transform, clip rectangle and color scale from its ancestors. Leaves under ordinary
 * internal nodes are drawn at once, and the built-up settings are pushed to the graphics state
 * only when they may have changed since the last leaf. Internal nodes in Static mode go to a
 * cached StaticSubTree, which builds render batches once and replays them until the node raises
 * BatchingInvalidated or its incoming settings change. Each Draw stamps the static subtrees it
 * visits and disposes any it did not visit.
 */
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Graphics.RenderTrees
{
    public class RenderTreeRoot : InternalNode, IDisposable
    {
        /// <summary>
        /// Settings built up from the root down a branch; a null Clipper means no clip rectangle
        /// has been set along the branch.
        /// </summary>
        public struct InternalRenderSettings
        {
            public Rect? Clipper;
            public Matrix Transform;
            public Color ColorScale;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Equals(InternalRenderSettings other)
            {
                // Value equality; StaticSubTree.Draw uses it to decide whether its cached batches
                // are still valid.
                return Clipper.Equals(other.Clipper) && Transform.Equals(other.Transform) && ColorScale.Equals(other.ColorScale);
            }

            public override bool Equals(object obj)
            {
                return obj is InternalRenderSettings ? Equals((InternalRenderSettings)obj) : false;
            }

            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 23 + Clipper.GetHashCode();
                hash = hash * 23 + Transform.GetHashCode();
                hash = hash * 23 + ColorScale.GetHashCode();
                return hash;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void ApplyTo(GraphicsManager gfx)
            {
                // ColorScale is not applied here; DrawNode passes it to each leaf's DrawDynamic
                // instead.
                gfx.Clipper = (IntRect?)Clipper;
                // The tree's transform is composed onto gfx.BaseTransform, so tree transforms are
                // relative to the base rather than replacing it.
                gfx.Transform = gfx.BaseTransform * Transform;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator ==(InternalRenderSettings left, InternalRenderSettings right)
            {
                return left.Equals(right);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator !=(InternalRenderSettings left, InternalRenderSettings right)
            {
                return !left.Equals(right);
            }
        }

        /// <summary>
        /// Caches the render batches for one Static-mode node and rebuilds them lazily whenever
        /// they are invalidated.
        /// </summary>
        private class StaticSubTree : IDisposable
        {
            private List<IRenderBatch> _batches = new List<IRenderBatch>();
            /// <summary>
            /// Starts dirty so the first Draw builds the batches.
            /// </summary>
            private bool _isDirty = true;
            private RenderTreeRoot _rtr;
            private IRenderTreeInternalNode _subTreeRoot;
            private InternalRenderSettings _prevRenderSettings;

            /// <summary>
            /// Set by RenderTreeRoot.DrawNode on every visit; RenderTreeRoot.Draw destroys this
            /// subtree when the value lags behind the current frame's mark.
            /// </summary>
            public int MarkNumber;

            public StaticSubTree(RenderTreeRoot rtr, IRenderTreeInternalNode subTreeRoot)
            {
                _rtr = rtr;
                _subTreeRoot = subTreeRoot;
                _subTreeRoot.BatchingInvalidated += Invalidate;
            }

            public void Dispose()
            {
                // Disposes the batches before unsubscribing, so no GPU-side batch outlives the
                // cache.
                Invalidate();
                _subTreeRoot.BatchingInvalidated -= Invalidate;
            }

            public void Draw(GraphicsManager gfx, InternalRenderSettings renderSettings)
            {
                // A moved or recolored parent changes the settings baked into the batches, so they
                // must be rebuilt.
                if (!renderSettings.Equals(_prevRenderSettings)) {
                    _prevRenderSettings = renderSettings;
                    Invalidate();
                }

                if (_isDirty)
                {
                    // Receives a copy of the settings, and CreateBatches restores it after each
                    // internal node, so the local value ends unchanged.
                    CreateBatches(gfx, _subTreeRoot, ref renderSettings);
                    _isDirty = false;
                }

                for(int i = _batches.Count, index = 0; index < i; index++)
                {
                    _batches[index].Draw(gfx);
                }
            }

            /// <summary>
            /// Mirrors DrawNode but emits batches instead of drawing. When called with the subtree
            /// root, that root is Static rather than Dynamic, so it takes the child branch and its
            /// own settings are pushed too. Internal nodes without children contribute nothing.
            /// </summary>
            private void CreateBatches(GraphicsManager gfx, IRenderTreeNode node, ref InternalRenderSettings curRenderSettings)
            {
                if (!node.IsEnabled)
                    return;

                IRenderTreeInternalNode internalNode = node as IRenderTreeInternalNode;
                if (internalNode != null)
                {
                    if (internalNode.PerformanceMode == RenderPerformanceMode.Dynamic)
                    {
                        // Nested Dynamic nodes are not batched; they keep the settings in force at
                        // build time and are redrawn through DrawNode on every replay.
                        var dynBatch = new DynamicSubTreeBatch(_rtr, internalNode, curRenderSettings);
                        _batches.Add(dynBatch);
                        return;
                    }
                    else
                    {
                        List<IRenderTreeNode> children = internalNode.GetChildren();
                        int numChildren = children.Count;
                        if (numChildren > 0)
                        {
                            InternalRenderSettings prevRenderSettings = curRenderSettings;
                            internalNode.GetRenderSettings(out var nextRenderSettings);
                            PushRenderSettings(ref nextRenderSettings, ref curRenderSettings);

                            for(int i = 0; i < numChildren; i++)
                            {
                                CreateBatches(gfx, children[i], ref curRenderSettings);
                            }

                            curRenderSettings = prevRenderSettings;
                            return;
                        }
                    }
                } else
                {
                    // Any node that is not an internal node is treated as a leaf, so other node
                    // types would throw InvalidCastException here.
                    var leafNode = (IRenderTreeLeafNode)node;
                    var bounds = leafNode.GetBounds(curRenderSettings);
                    if (!TryAddToExistingBatch(leafNode, ref curRenderSettings, bounds))
                    {
                        var batch = leafNode.CreateRenderBatch(gfx, curRenderSettings, bounds);
                        _batches.Add(batch);
                    }
                    
                }
            }

            /// <summary>
            /// Scans batches from newest to oldest. It only moves past a batch when that batch
            /// reports CanRenderAfter for the leaf's bounds. With null bounds only the newest batch
            /// is tried. For batches [A, B], if B rejects the leaf but CanRenderAfter(bounds) is
            /// true, A gets a chance to accept it.
            /// </summary>
            private bool TryAddToExistingBatch(IRenderTreeLeafNode leafNode, ref InternalRenderSettings curRenderSettings, Rect? preComputedBounds)
            {
                int numBatches = _batches.Count;
                if (numBatches >= 1)
                {
                    for (int i = numBatches-1; i >= 0; i--)
                    {
                        var batch = _batches[i];
                        if (batch.TryAddToBatch(leafNode, curRenderSettings, preComputedBounds))
                            return true;

                        if(!preComputedBounds.HasValue || !batch.CanRenderAfter(preComputedBounds.Value))
                        {
                            return false;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Called from the node's BatchingInvalidated event, from Draw on a settings change,
            /// and from Dispose.
            /// </summary>
            private void Invalidate()
            {
                for(int i = _batches.Count, index = 0; index < i; index++)
                {
                    _batches[index].Dispose();
                }
                _batches.Clear();
                _isDirty = true;
            }
        }

        /// <summary>
        /// Wraps a Dynamic node inside a static subtree. It accepts no leaves and never lets a
        /// later leaf move past it, which keeps draw order intact around it.
        /// </summary>
        private class DynamicSubTreeBatch : IRenderBatch
        {
            private RenderTreeRoot _rtr;
            private IRenderTreeInternalNode _subTreeRoot;
            private InternalRenderSettings _curRenderSettings;

            public DynamicSubTreeBatch(RenderTreeRoot rtr, IRenderTreeInternalNode subTreeRoot, InternalRenderSettings curRenderSettings)
            {
                _rtr = rtr;
                _subTreeRoot = subTreeRoot;
                _curRenderSettings = curRenderSettings;
            }

            public void Dispose()
            {

            }

            public void Draw(GraphicsManager gfx)
            {
                // Starting dirty forces ApplyTo at the first leaf, because earlier batches may
                // have left the graphics state anywhere. DrawNode restores _curRenderSettings
                // before returning, so the stored settings stay fixed.
                bool temp = true;
                _rtr.DrawNode(gfx, _subTreeRoot, ref _curRenderSettings, ref temp);
            }

            public bool TryAddToBatch(IRenderTreeLeafNode leafNode, InternalRenderSettings renderSettings, Rect? preComputedBounds)
            {
                return false;
            }

            public bool CanRenderAfter(Rect rect)
            {
                return false;
            }
        }

        /// <summary>
        /// Keyed by node instance; entries are added in DrawNode and removed by the sweep in Draw.
        /// </summary>
        private Dictionary<IRenderTreeInternalNode, StaticSubTree> _staticSubTrees;
        private int _curMarkNum;
        private bool _disposed;

        public RenderTreeRoot()
        {
            _staticSubTrees = new Dictionary<IRenderTreeInternalNode, StaticSubTree>();
            // Incremented once per Draw; a fresh subtree is stamped with the current value in the
            // same call that creates it.
            _curMarkNum = int.MinValue;
        }

        public void Dispose()
        {
            foreach(var kv in _staticSubTrees)
            {
                var subTree = kv.Value;
                subTree.Dispose();
            }
            _disposed = true;
        }

        public void Draw(GraphicsManager gfx)
        {
            if (gfx == null)
                throw new ArgumentNullException(nameof(gfx));

            // Pushing transform and clipper lets the walk change the graphics state freely and
            // still restore it when Draw returns.
            using (gfx.PushTransform())
            using (gfx.PushClipper())
            {
                // The tree starts from whatever clipper the caller set, an identity transform and
                // white as the color scale.
                InternalRenderSettings initSettings = new InternalRenderSettings()
                {
                    Clipper = (Rect?)gfx.Clipper,
                    Transform = Matrix.Identity,
                    ColorScale = Color.White
                };
                // False is enough because the root is an internal node: pushing its settings sets
                // the flag before any leaf is drawn.
                bool renderSettingsDirty = false;

                DrawNode(gfx, this, ref initSettings, ref renderSettingsDirty);
            }

            // Static subtrees not reached this frame are collected first and then destroyed,
            // because the dictionary cannot be modified while it is being enumerated. This covers
            // nodes that were disabled, detached or switched to Dynamic.
            List<IRenderTreeInternalNode> nodesToRemove = null;
            foreach (var (node, subTree) in _staticSubTrees)
            {
                if (subTree.MarkNumber != _curMarkNum)
                {
                    if (nodesToRemove == null)
                        nodesToRemove = new List<IRenderTreeInternalNode>();
                    nodesToRemove.Add(node);
                }
            }

            if (nodesToRemove != null)
            {
                foreach(var node in nodesToRemove)
                {
                    DestroyStaticSubTree(node);
                }
            }

            _curMarkNum++;
        }

        /// <summary>
        /// renderSettingsDirty records whether the graphics state may no longer match
        /// curRenderSettings, so ApplyTo runs only when needed.
        /// </summary>
        private void DrawNode(GraphicsManager gfx, IRenderTreeNode node, ref InternalRenderSettings curRenderSettings, ref bool renderSettingsDirty)
        {
            if (!node.IsEnabled)
            {
                return;
            }

            var internalNode = node as IRenderTreeInternalNode;
            if (internalNode != null)
            {
                // Static mode nodes only get redrawn if their properties change.
                // If we used the normal DrawNode code, then the sub-tree would change
                // every draw call as the global render settings would change, causing
                // many pointless batch regeneration calls.
                if(internalNode.PerformanceMode == RenderPerformanceMode.Static)
                {
                    if(!_staticSubTrees.TryGetValue(internalNode, out StaticSubTree subTree))
                    {
                        subTree = CreateStaticSubTree(internalNode);
                    }
                    subTree.Draw(gfx, curRenderSettings);
                    subTree.MarkNumber = _curMarkNum;
                    // The subtree's batches may have changed the graphics state, so the next leaf
                    // must reapply.
                    renderSettingsDirty = true;
                    return;
                }

                var children = internalNode.GetChildren();
                int numChildren = children.Count;
                // A childless internal node pushes nothing and draws nothing.
                if (numChildren > 0)
                {
                    var prevRenderSettings = curRenderSettings;
                    internalNode.GetRenderSettings(out var nextRenderSettings);
                    PushRenderSettings(ref nextRenderSettings, ref curRenderSettings);
                    renderSettingsDirty = true;

                    for (int i = 0; i < numChildren; i++)
                    {
                        DrawNode(gfx, children[i], ref curRenderSettings, ref renderSettingsDirty);
                    }

                    // The settings are restored from a saved copy rather than by inverting the
                    // transform, and the state is flagged because the graphics state still holds
                    // the child settings.
                    curRenderSettings = prevRenderSettings;
                    renderSettingsDirty = true;
                }
            } else
            {
                var leafNode = (IRenderTreeLeafNode)node;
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
            var subTree = new StaticSubTree(this, subTreeRoot);
            _staticSubTrees.Add(subTreeRoot, subTree);
            return subTree;
        }

        private void DestroyStaticSubTree(IRenderTreeInternalNode subTreeRoot)
        {
            var subTree = _staticSubTrees[subTreeRoot];
            _staticSubTrees.Remove(subTreeRoot);
            subTree.Dispose();
        }

        /// <summary>
        /// Combines a node's settings onto its parent's. The transform is multiplied with the
        /// child's on the right. The child's clipper is then mapped through the combined transform,
        /// so it is given in the child's own local space. Color scales multiply.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PushRenderSettings(ref InternalRenderSettings newSettings, ref InternalRenderSettings ontoSettings)
        {
            ontoSettings.Transform *= newSettings.Transform;
            if (newSettings.Clipper.HasValue)
            {
                var computedClipper = ontoSettings.Transform.TransformRect(newSettings.Clipper.Value);
                if (ontoSettings.Clipper.HasValue)
                {
                    // Clippers that do not overlap yield Rect.Zero rather than null, because null
                    // would mean no clipping and would draw everything.
                    ontoSettings.Clipper = ontoSettings.Clipper.Value.FindIntersection(computedClipper) ?? Rect.Zero;
                } else
                {
                    ontoSettings.Clipper = computedClipper;
                }
            }
            ontoSettings.ColorScale *= newSettings.ColorScale;
        }
    }
}
