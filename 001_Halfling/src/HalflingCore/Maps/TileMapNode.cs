/*
 * Organizes map tiles into a binary tree of regions and tracks, for each texture, which contiguous
 * span of a draw batch each subtree's tiles occupy, so drawing can issue one range call for a
 * whole covered subtree. The constructor splits regions recursively and AddTile routes tiles down
 * to leaves. PrepareForRendering must then run once to number visible tiles through the prepare
 * callback and merge spans bottom up. Draw either tests the view rectangle directly or replays a
 * tree built by MakeDrawInfo. ReplaceTile swaps one tile's type, edits the batch through the
 * remove, insert and replace callbacks, and keeps spans in step by adjusting ancestors and later
 * siblings.
 */
using System;
using System.Collections.Generic;
using Halfling.Game;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// Each node covers a rectangle; leaves hold tiles, while inner nodes hold two children that
    /// split their rectangle and per-texture spans that join their children's spans.
    /// </summary>
    internal class TileMapNode<TKey, TTileType>
        where TKey : struct
        where TTileType : ITileType
    {
        /// <summary>
        /// Fraction of a node's area the view must cover for the node's whole span to be drawn in
        /// one call instead of descending; a view covering 80% of an inner node draws all of its
        /// tiles, the unseen 20% included.
        /// </summary>
        private const float _drawParentThreshold = 0.7f;

        /// <summary>
        /// Only leaves fill this list; for each texture its visible tiles appear in the same order
        /// as their batch indices, which GetBatchIndexOffset relies on.
        /// </summary>
        private readonly List<NodeTile<TKey>> _tiles = new List<NodeTile<TKey>>();
        /// <summary>
        /// Per texture, the inclusive span of batch indices held by this subtree; after
        /// replacements a span can shrink to empty (High below Low) while its entry stays.
        /// </summary>
        private readonly Dictionary<Texture, DrawIndices> _drawIndices = new Dictionary<Texture, DrawIndices>();

        private readonly Rect _region;
        private readonly TileMapNode<TKey, TTileType> _child1;
        private readonly TileMapNode<TKey, TTileType> _child2;
        /// <summary>
        /// Levels remaining below this node; 0 marks a leaf, which has no children.
        /// </summary>
        private readonly int level;
        /// <summary>
        /// Null at the root, where GetHighIndex stops climbing and returns -1.
        /// </summary>
        private readonly TileMapNode<TKey, TTileType> _parent;

        public TileMapNode(Rect region, int numLevels, Vector2D tileSize, TileMapNode<TKey, TTileType> parent)
        {
            this._region = region;
            this.level = numLevels;
            this._parent = parent;

            // The split runs across the longer side (height wins ties) and snaps to the tile grid:
            // with a tile height of 10 and a region height of 70, the 7 rows halve to 3 by
            // truncation, so the first child gets 3 rows and the second 4.
            if (numLevels > 0)
            {
                float mid;
                if (region.Height >= region.Width)
                {
                    mid = region.Top + (int)(region.Height / tileSize.Y / 2) * tileSize.Y;
                    _child1 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(region.Left, region.Top, region.Right, mid),
                        numLevels - 1, tileSize, this);
                    _child2 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(region.Left, mid, region.Right, region.Bottom),
                        numLevels - 1, tileSize, this);
                }
                else
                {
                    mid = region.Left + (int)(region.Width / tileSize.X / 2) * tileSize.X;
                    _child1 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(region.Left, region.Top, mid, region.Bottom),
                        numLevels - 1, tileSize, this);
                    _child2 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(mid, region.Top, region.Right, region.Bottom),
                        numLevels - 1, tileSize, this);
                }
            }
        }

        /// <summary>
        /// Only the first child's rectangle is tested; any position outside it goes to the second
        /// child.
        /// </summary>
        public void AddTile(NodeTile<TKey> t)
        {
            if (level > 0)
            {
                if (_child1._region.Contains(t.Position))
                {
                    _child1.AddTile(t);
                }
                else
                {
                    _child2.AddTile(t);
                }
            }
            else
            {
                _tiles.Add(t);
            }
        }

        /// <summary>
        /// Public form of ReplaceTileAndGetInfo; the texture change it reports is only needed by
        /// the recursion.
        /// </summary>
        public void ReplaceTile(Rect pos, TKey type, ITileSet<TKey, TTileType> tileSet, RemoveTileCallback remove,
            InsertTileCallback insert, ReplaceTileCallback replace)
        {
            ReplaceTileAndGetInfo(pos, type, tileSet, remove, insert, replace);
        }

        /// <summary>
        /// Prepares this node for tile rendering, should be called only after all tiles have been added.
        /// </summary>
        public void PrepareForRendering(PrepareTileCallback prepare, ITileSet<TKey, TTileType> tileSet)
        {
            // Leaves take an index from prepare for each visible tile, and indices for one texture
            // must arrive consecutively within a leaf, such as 7, 8, 9; a gap throws.
            if (level == 0)
            {
                for (int i = 0; i < _tiles.Count; i++)
                {
                    NodeTile<TKey> tile = _tiles[i];
                    TileDrawInfo? drawInfo = tileSet[tile.Type].MakeDrawInfo(tile.Position);
                    // Stored back so the list records whether the tile has a batch entry, which
                    // later offset counts depend on.
                    tile.Visible = drawInfo.HasValue;
                    _tiles[i] = tile;

                    if (drawInfo.HasValue)
                    {
                        Texture tex = drawInfo.Value.Texture;
                        DrawIndices indices;
                        int index = prepare.Invoke(drawInfo.Value);
                        if (_drawIndices.TryGetValue(tex, out indices))
                        {
                            if (indices.High + 1 != index)
                                throw new Exception("Internal error: unexpected tile draw indices.");
                            indices.High = index;
                            _drawIndices[tex] = indices;
                        }
                        else
                        {
                            indices = new DrawIndices(index, index);
                            _drawIndices.Add(tex, indices);
                        }
                    }
                }
            }
            else
            {
                // Children are prepared child1 first, so child2's spans must start right after
                // child1's; merging checks this and joins them, so [3,5] and [6,8] become [3,8].
                _child1.PrepareForRendering(prepare, tileSet);
                _child2.PrepareForRendering(prepare, tileSet);

                foreach (KeyValuePair<Texture, DrawIndices> pair in _child1._drawIndices)
                {
                    _drawIndices.Add(pair.Key, pair.Value);
                }
                foreach (KeyValuePair<Texture, DrawIndices> pair in _child2._drawIndices)
                {
                    DrawIndices indices;
                    if (_drawIndices.TryGetValue(pair.Key, out indices))
                    {
                        if (indices.High + 1 != pair.Value.Low)
                            throw new Exception("Internal error: unexpected tile draw indices.");

                        indices.High = pair.Value.High;
                        _drawIndices[pair.Key] = indices;
                    }
                    else
                    {
                        _drawIndices.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Descent stops at a leaf, or at a node the view covers by at least the threshold, with
        /// one callback for the node's whole span; otherwise only children touching the view are
        /// visited. A node with no span, or an empty one, for the texture draws nothing.
        /// </summary>
        public void Draw(Rect region, Texture tex, DrawRangeCallback callback)
        {
            DrawIndices indices;
            if (_drawIndices.TryGetValue(tex, out indices))
            {
                if (indices.High < indices.Low)
                    return;

                if (level == 0)
                {
                    callback(tex, indices.Low, indices.High);
                    return;
                }

                Rect? intersection = region.FindIntersection(_region);
                if (intersection.HasValue && intersection.Value.Area / _region.Area >= _drawParentThreshold)
                {
                    callback(tex, indices.Low, indices.High);
                    return;
                }

                if (_child1._region.IntersectsWith(region))
                    _child1.Draw(region, tex, callback);
                if (_child2._region.IntersectsWith(region))
                    _child2.Draw(region, tex, callback);
            }
        }
        /// <summary>
        /// This method is the same as the first but uses an existing MapDrawInfo rather than the current viewport
        /// to determine what needs to be drawn.
        /// </summary>
        public void Draw(MapDrawInfo drawInfo, Texture tex, DrawRangeCallback callback)
        {
            DrawIndices indices;
            if (_drawIndices.TryGetValue(tex, out indices))
            {
                if (indices.High < indices.Low)
                    return;

                // drawAll marks a leaf or a covered node, so the whole span goes out in one call;
                // otherwise only children with a recorded entry are visited, repeating the choices
                // MakeDrawInfo made.
                if (drawInfo.drawAll)
                {
                    callback(tex, indices.Low, indices.High);
                    return;
                }

                if (drawInfo.child1 != null)
                    _child1.Draw(drawInfo.child1, tex, callback);
                if (drawInfo.child2 != null)
                    _child2.Draw(drawInfo.child2, tex, callback);
            }
        }

        /// <summary>
        /// Makes the same decisions as Draw(Rect) but without regard to texture, so one tree can be
        /// replayed for every texture. Leaves are always drawAll, so a replay never reads child
        /// entries below a leaf.
        /// </summary>
        public MapDrawInfo MakeDrawInfo(Rect region)
        {
            MapDrawInfo drawInfo = new MapDrawInfo();

            if (level == 0)
            {
                drawInfo.drawAll = true;
            }
            else
            {
                Rect? intersection = region.FindIntersection(_region);
                if (intersection.HasValue && intersection.Value.Area / _region.Area >= _drawParentThreshold)
                {
                    drawInfo.drawAll = true;
                }
                else
                {
                    if (_child1._region.IntersectsWith(region))
                        drawInfo.child1 = _child1.MakeDrawInfo(region);
                    if (_child2._region.IntersectsWith(region))
                        drawInfo.child2 = _child2.MakeDrawInfo(region);
                }
            }

            return drawInfo;
        }

        /// <summary>
        /// Returns null when no span changed size; otherwise returns the texture that lost a
        /// visible tile and the one that gained one, either possibly null. Each inner node on the
        /// way back shrinks the old texture's span and grows the new one's, and when the change was
        /// in child1 it also shifts child2's spans, since those follow child1's in the batch.
        /// </summary>
        private TileReplacedInfo ReplaceTileAndGetInfo(Rect pos, TKey type, ITileSet<TKey, TTileType> tileSet, RemoveTileCallback remove,
            InsertTileCallback insert, ReplaceTileCallback replace)
        {
            if (level > 0)
            {
                if (_child1._region.Contains(pos))
                {
                    TileReplacedInfo info = _child1.ReplaceTileAndGetInfo(pos, type, tileSet, remove, insert, replace);

                    if (info != null)
                    {
                        DrawIndices indices;
                        if (info.OldTex != null && _drawIndices.TryGetValue(info.OldTex, out indices))
                        {
                            indices.High--;
                            _drawIndices[info.OldTex] = indices;
                        }
                        if (info.NewTex != null)
                        {
                            if (_drawIndices.TryGetValue(info.NewTex, out indices))
                            {
                                indices.High++;
                                _drawIndices[info.NewTex] = indices;
                            }
                            else
                            {
                                // This subtree had no span for the new texture, so it takes the
                                // one child1 just created.
                                _drawIndices.Add(info.NewTex, _child1._drawIndices[info.NewTex]);
                            }
                        }

                        // Everything in child2 lies after child1 in the batch: one fewer
                        // old-texture entry before it moves its old spans down by one, and one
                        // more new-texture entry moves its new spans up by one.
                        _child2.AdjustIndices(info.OldTex, info.NewTex);
                    }

                    return info;
                }
                else
                {
                    // A change inside child2 needs no sibling shift here, since nothing in child1
                    // comes after it; ancestors shift their own later siblings.
                    TileReplacedInfo info = _child2.ReplaceTileAndGetInfo(pos, type, tileSet, remove, insert, replace);

                    if (info != null)
                    {
                        DrawIndices indices;
                        if (info.OldTex != null && _drawIndices.TryGetValue(info.OldTex, out indices))
                        {
                            indices.High--;
                            _drawIndices[info.OldTex] = indices;
                        }
                        if (info.NewTex != null)
                        {
                            if (_drawIndices.TryGetValue(info.NewTex, out indices))
                            {
                                indices.High++;
                                _drawIndices[info.NewTex] = indices;
                            }
                            else
                            {
                                _drawIndices.Add(info.NewTex, _child2._drawIndices[info.NewTex]);
                            }
                        }
                    }

                    return info;
                }
            }

            // Exact rectangle match; throws KeyNotFoundException when no tile has this position.
            int tileIndex = GetTileIndex(pos);
            NodeTile<TKey> tile = _tiles[tileIndex];
            if (!tile.Type.Equals(type))
            {
                TTileType oldT = tileSet[tile.Type];
                TTileType newT = tileSet[type];
                TileDrawInfo? oldInfo = oldT.MakeDrawInfo(pos);
                TileDrawInfo? newInfo = newT.MakeDrawInfo(pos);

                // The batch entry must move when the texture changes or the tile becomes visible
                // or hidden; only a same-texture change between two visible tiles is overwritten
                // in place.
                if (oldT.Texture != newT.Texture || !oldInfo.HasValue || !newInfo.HasValue)
                {
                    if (oldInfo.HasValue)
                    {
                        DrawIndices indices = _drawIndices[oldT.Texture];
                        // Batch position is the leaf's span start plus the count of earlier
                        // visible same-texture tiles in this leaf; with Low 10 and two such tiles
                        // it is 12.
                        int index1 = indices.Low + GetBatchIndexOffset(tileIndex, tileSet);
                        remove(oldT.Texture, index1);
                        indices.High--;
                        _drawIndices[oldT.Texture] = indices;
                    }

                    // Removing the tile and appending it keeps list order equal to batch order,
                    // because the new entry is inserted at the end of the leaf's span.
                    _tiles.RemoveAt(tileIndex);

                    if (newInfo.HasValue)
                    {
                        DrawIndices indices;
                        if (!_drawIndices.TryGetValue(newT.Texture, out indices))
                        {
                            // With no span here, one is started right after the last entry of this
                            // texture in earlier subtrees: a preceding High of 4 gives Low 5 and
                            // High 4, an empty span the insert below grows to [5,5]; with no
                            // earlier entry GetHighIndex gives -1 and the span starts at 0.
                            int high = GetHighIndex(newT.Texture, this) + 1;
                            int low = high - 1;
                            indices = new DrawIndices(high, low);
                            _drawIndices.Add(newT.Texture, indices);
                        }
                        insert(indices.High + 1, newInfo.Value);
                        indices.High++;
                        _drawIndices[newT.Texture] = indices;
                    }
                    _tiles.Add(new NodeTile<TKey>(pos, type, newInfo.HasValue));

                    return new TileReplacedInfo(oldInfo.HasValue ? oldT.Texture : null, newInfo.HasValue ? newT.Texture : null);
                }
                else
                {
                    // Same texture and both tiles visible: the entry is overwritten at its batch
                    // position, no span changes, and null is returned.
                    Texture tex = tileSet[tile.Type].Texture;
                    DrawIndices indices = _drawIndices[tex];
                    int index = indices.Low + GetBatchIndexOffset(tileIndex, tileSet);
                    replace(index, newInfo.Value);
                    _tiles[tileIndex] = new NodeTile<TKey>(pos, type, true);
                }
            }

            return null;
        }

        /// <summary>
        /// Shifts this subtree's old-texture span down by one and its new-texture span up by one,
        /// descending only when this node has either texture, since a node's entries include every
        /// texture its children have.
        /// </summary>
        private void AdjustIndices(Texture oldTex, Texture newTex)
        {
            bool oldInDict = oldTex != null && _drawIndices.ContainsKey(oldTex);
            bool newInDict = newTex != null && _drawIndices.ContainsKey(newTex);

            if (level > 0)
            {
                if (oldInDict || newInDict)
                {
                    _child1.AdjustIndices(oldTex, newTex);
                    _child2.AdjustIndices(oldTex, newTex);
                }
            }

            if (oldInDict)
            {
                DrawIndices indices = _drawIndices[oldTex];
                indices.Low--;
                indices.High--;
                _drawIndices[oldTex] = indices;
            }
            if (newInDict)
            {
                DrawIndices indices = _drawIndices[newTex];
                indices.Low++;
                indices.High++;
                _drawIndices[newTex] = indices;
            }
        }

        /// <summary>
        /// Finds the High of the nearest span of tex that ends before stopAt in child1-then-child2
        /// order by climbing: a leaf passes itself up, a node reached from child2 checks child1's
        /// span, a node reached from child1 passes upward, and -1 means nothing earlier exists.
        /// </summary>
        private int GetHighIndex(Texture tex, TileMapNode<TKey, TTileType> stopAt)
        {
            if (level == 0)
            {
                if (stopAt != this)
                {
                    DrawIndices indices;
                    if (_drawIndices.TryGetValue(tex, out indices))
                        return indices.High;
                    else if (_parent != null)
                        return _parent.GetHighIndex(tex, this);
                    else
                        return -1;
                }
                else
                {
                    if (_parent != null)
                        return _parent.GetHighIndex(tex, this);
                    else
                        return -1;
                }
            }
            else
            {
                if (_child1 != stopAt)
                {
                    if (_child2 != stopAt)
                    {
                        DrawIndices indices;
                        if (_drawIndices.TryGetValue(tex, out indices))
                            return indices.High;
                        else if (_parent != null)
                            return _parent.GetHighIndex(tex, this);
                        else
                            return -1;
                    }
                    else
                    {
                        DrawIndices indices;
                        if (_child1._drawIndices.TryGetValue(tex, out indices))
                            return indices.High;
                        else if (_parent != null)
                            return _parent.GetHighIndex(tex, this);
                        else
                            return -1;
                    }
                }
                else
                {
                    if (_parent != null)
                        return _parent.GetHighIndex(tex, this);
                    else
                        return -1;
                }
            }
        }

        private int GetTileIndex(Rect pos)
        {
            for (int i = 0; i < _tiles.Count; i++)
            {
                if (_tiles[i].Position == pos)
                    return i;
            }

            throw new KeyNotFoundException("No tile at the specified position exists.");
        }
        /// <summary>
        /// Counts earlier visible tiles in this leaf with the same texture; hidden tiles have no
        /// batch entry and are skipped.
        /// </summary>
        private int GetBatchIndexOffset(int tileIndex, ITileSet<TKey, TTileType> tileSet)
        {
            NodeTile<TKey> tile = _tiles[tileIndex];
            int offset = 0;
            for (int i = 0; i < tileIndex; i++)
            {
                if (_tiles[i].Visible && tileSet[_tiles[i].Type].Texture == tileSet[tile.Type].Texture)
                    offset++;
            }

            return offset;
        }

        #region Helper Classes

        /// <summary>
        /// Inclusive span of batch indices for one texture; High below Low means empty.
        /// </summary>
        private struct DrawIndices
        {
            public int Low;
            public int High;

            public DrawIndices(int low, int high)
            {
                this.Low = low;
                this.High = high;
            }
        }
        /// <summary>
        /// Result of a leaf replacement; a null field means that side had no visible tile, so that
        /// texture's spans are left as they are.
        /// </summary>
        private class TileReplacedInfo
        {
            public readonly Texture OldTex;
            public readonly Texture NewTex;

            public TileReplacedInfo(Texture oldTex, Texture newTex)
            {
                this.OldTex = oldTex;
                this.NewTex = newTex;
            }
        }

        #endregion
    }
}
