/*
 * Works out where rectangles of given sizes go inside a bounded area, using a linked list of free
 * rects. Items are placed largest first. For each one, FindBestRect picks a free rect, SplitRect
 * replaces that rect with up to two leftovers, and InsertRect merges each leftover with
 * edge-sharing neighbours or inserts it in order of width plus height. The caller's free list and
 * the running bounds are mutated across placements.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics.Atlasing
{
    public static class AtlasUtil
    {
        public static bool ComputeAtlasRects<TKey>(IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes, IntVector2D maxSize, bool powerOf2, int padding, ICollection<KeyValuePair<TKey, IntRect>> resultRects, out IntVector2D resultSize)
        {
            var rects = new LinkedList<IntRect>();
            // The single starting free rect sits at (padding, padding) with size maxSize minus
            // padding, so placements keep a padding gap from the left and top edges.
            rects.AddLast(new IntRect(new IntVector2D(padding, padding), new IntVector2D(maxSize.X - padding, maxSize.Y - padding)));

            return AddAtlasRects(sizes, powerOf2, padding, rects, resultRects, out resultSize);
        }

        public static bool AddAtlasRects<TKey>(IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes, bool powerOf2, int padding, LinkedList<IntRect> availableRects, ICollection<KeyValuePair<TKey, IntRect>> resultRects, out IntVector2D resultSize)
        {
            if (sizes == null)
                throw new ArgumentNullException(nameof(sizes));
            if (availableRects == null)
                throw new ArgumentNullException(nameof(availableRects));
            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));

            // Copying enumerates sizes once so they can be sorted ascending by width plus height.
            // Items are then popped from the end, so the largest are placed first.
            var list = new List<KeyValuePair<TKey, IntVector2D>>(sizes);
            list.Sort((KeyValuePair<TKey, IntVector2D> a, KeyValuePair<TKey, IntVector2D> b) =>
            {
                int lhs = a.Value.X + a.Value.Y;
                int rhs = b.Value.X + b.Value.Y;

                return lhs.CompareTo(rhs);
            });

            resultSize = IntVector2D.Zero;
            while (list.Count > 0)
            {
                var kvp = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);

                IntVector2D size = kvp.Value;
                // Padding is added to the space that is searched for and carved out, leaving a gap
                // to the right and below each item.
                size.X += padding;
                size.Y += padding;

                LinkedListNode<IntRect> lln = FindBestRect(availableRects, size, resultSize, powerOf2);
                // If no free rect fits, false is returned at once; entries already added to
                // resultRects stay, and availableRects is left partly consumed.
                if (lln != null)
                {
                    var rect = new IntRect(lln.Value.Location, kvp.Value);
                    resultRects.Add(new KeyValuePair<TKey, IntRect>(kvp.Key, rect));

                    rect.Width += padding;
                    rect.Height += padding;

                    SplitRect(lln, rect.Size);

                    resultSize.X = Math.Max(resultSize.X, rect.Right);
                    resultSize.Y = Math.Max(resultSize.Y, rect.Bottom);

                    if (powerOf2)
                        resultSize = Pow2Size(resultSize);
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Among free rects large enough for size, picks the one whose use grows the bounds' area
        /// least, breaking ties by the smaller growth in width plus height. Example: with curSize
        /// (40,40) and size (10,10), a rect at (0,40) gives bounds (40,50) and one at (40,0) gives
        /// (50,40). Both add area 400 and 10 to width plus height, so the earlier node wins.
        /// </summary>
        private static LinkedListNode<IntRect> FindBestRect(LinkedList<IntRect> rects, IntVector2D size, IntVector2D curSize, bool powerOf2)
        {
            int curArea = curSize.X * curSize.Y;
            int curManhattan = curSize.X + curSize.Y;

            LinkedListNode<IntRect> result = rects.First;

            LinkedListNode<IntRect> bestRect = null;
            int bestAreaDiff = int.MaxValue;
            int bestManhattanDiff = int.MaxValue;

            while (result != null)
            {
                IntRect rect = result.Value;

                if (rect.Width >= size.X && rect.Height >= size.Y)
                {
                    var newSize = new IntVector2D(Math.Max(curSize.X, rect.X + size.X), Math.Max(curSize.Y, rect.Y + size.Y));
                    if (powerOf2)
                        newSize = Pow2Size(newSize);

                    int areaDiff = (newSize.X * newSize.Y) - curArea;
                    int manhattanDiff = (newSize.X + newSize.Y) - curManhattan;

                    if (areaDiff < bestAreaDiff || (areaDiff == bestAreaDiff && manhattanDiff < bestManhattanDiff))
                    {
                        bestRect = result;
                        bestAreaDiff = areaDiff;
                        bestManhattanDiff = manhattanDiff;
                    }
                }

                result = result.Next;
            }

            return bestRect;
        }
            
        private static void SplitRect(LinkedListNode<IntRect> lln, IntVector2D size)
        {
            IntRect rect = lln.Value;

            // Split rest into two rects
            IntRect leftOver1, leftOver2;
            // The cut follows the larger remainder. Example: with a free rect of 100x50 and a size
            // of 30x20, the remaining width 70 is at least the remaining height 30. So leftOver1
            // is the 30x30 strip under the item and leftOver2 the 70x50 strip to its right.
            if ((rect.Width - size.X) >= (rect.Height - size.Y))
            {
                leftOver1 = new IntRect(rect.X, rect.Y + size.Y, size.X, rect.Height - size.Y);
                leftOver2 = new IntRect(rect.X + size.X, rect.Y, rect.Width - size.X, rect.Height);
            }
            else
            {
                leftOver1 = new IntRect(rect.X + size.X, rect.Y, rect.Width - size.X, size.Y);
                leftOver2 = new IntRect(rect.X, rect.Y + size.Y, rect.Width, rect.Height - size.Y);
            }

            // The owning list is read before the removal, because a removed node no longer reports
            // a list; leftovers with zero area are dropped.
            LinkedList<IntRect> list = lln.List;
            lln.List.Remove(lln);

            if (leftOver1.Area > 0)
                InsertRect(list, leftOver1);
            if (leftOver2.Area > 0)
                InsertRect(list, leftOver2);
        }

        private static void InsertRect(LinkedList<IntRect> rects, IntRect r)
        {
            // Merge adjacent rects if possible
            LinkedListNode<IntRect> lln = rects.First;
            // A rect that shares both side edges with a neighbour and touches it vertically, or
            // shares both top and bottom edges and touches it horizontally, replaces that
            // neighbour with their union, inserted recursively so it can merge again.
            while (lln != null)
            {
                IntRect existingRect = lln.Value;

                if (r.Left == existingRect.Left && r.Right == existingRect.Right)
                {
                    if (r.Top == existingRect.Bottom || r.Bottom == existingRect.Top)
                    {
                        rects.Remove(lln);
                        InsertRect(rects, r.Union(existingRect));
                        return;
                    }
                }
                else if (r.Top == existingRect.Top && r.Bottom == existingRect.Bottom)
                {
                    if (r.Left == existingRect.Right || r.Right == existingRect.Left)
                    {
                        rects.Remove(lln);
                        InsertRect(rects, r.Union(existingRect));
                        return;
                    }
                }

                lln = lln.Next;
            }

            // A rect that is not merged goes before the first node with a strictly larger width
            // plus height, keeping the list ascending; ties land after existing nodes.
            int manhattanDist = r.Width + r.Height;

            lln = rects.First;
            while (lln != null)
            {
                int nodeManhattan = lln.Value.Width + lln.Value.Height;
                if (manhattanDist < nodeManhattan)
                {
                    rects.AddBefore(lln, r);
                    return;
                }

                lln = lln.Next;
            }

            rects.AddLast(r);
        }

        private static IntVector2D Pow2Size(IntVector2D size)
        {
            // Applies Mathx.Pow2Ceiling to each axis separately and casts the results back to int.
            return new IntVector2D((int)Mathx.Pow2Ceiling(size.X), (int)Mathx.Pow2Ceiling(size.Y));
        }
    }
}
