using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Graphics.Atlasing
{
    /// <summary>
    /// Generic utility class for generating atlasses.
    /// </summary>
    public static class AtlasUtil
    {
        /// <summary>
        /// Computes rectangles for an atlas.
        /// This method does not guarantee that adding more atlas rects to ones add
        /// using this method will combine nicely, and trying to add duplicate rects
        /// will result in errors.
        /// </summary>
        /// <param name="sizes">Sizes of each thing to atlas.</param>
        /// <param name="maxSize">Maximum size of the resulting atlas. Space beyond this size will not be used.</param>
        /// <param name="powerOf2">Whether or not the computed atlas should use power of 2 size.</param>
        /// <param name="padding">Padding to put between each atlas entry.</param>
        /// <param name="resultRects">Resulting collection of key value pairs that map each key in
        /// <paramref name="sizes"/> to its equivalent atlas rect.</param>
        /// <param name="resultSize">The computed atlas size.</param>
        public static bool ComputeAtlasRects<TKey>(IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes, IntVector2D maxSize, bool powerOf2, int padding, ICollection<KeyValuePair<TKey, IntRect>> resultRects, out IntVector2D resultSize)
        {
            var availableRects = new LinkedList<IntRect>();
            availableRects.AddLast(new IntRect(new IntVector2D(padding, padding), new IntVector2D(maxSize.X - padding, maxSize.Y - padding)));
            return AddAtlasRects(sizes, powerOf2, padding, availableRects, resultRects, out resultSize);
        }

        /// <summary>
        /// Adds new atlas rects to the specified atlas rects. This expects
        /// that the rects specified in <paramref name="availableRects"/> will
        /// not overlap with each other. It also assumes that there is no
        /// space spared for any padding.
        /// </summary>
        public static bool AddAtlasRects<TKey>(IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes, bool powerOf2, int padding, LinkedList<IntRect> availableRects, ICollection<KeyValuePair<TKey, IntRect>> resultRects, out IntVector2D resultSize)
        {
            if (sizes == null)
                throw new ArgumentNullException(nameof(sizes));

            if (availableRects == null)
                throw new ArgumentNullException(nameof(availableRects));

            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));

            var sortedSizes = new List<KeyValuePair<TKey, IntVector2D>>(sizes);
            sortedSizes.Sort((a,b) =>
            {
                int aSum = a.Value.X + a.Value.Y;
                int bSum = b.Value.X + b.Value.Y;
                return aSum.CompareTo(bSum);
            });

            resultSize = IntVector2D.Zero;
            while (sortedSizes.Count > 0)
            {
                var (key, size) = sortedSizes[sortedSizes.Count - 1];
                sortedSizes.RemoveAt(sortedSizes.Count - 1);
                var searchSize = size;
                searchSize.X += padding;
                searchSize.Y += padding;
                var rectNode = FindBestRect(availableRects, searchSize, resultSize, powerOf2);
                if (rectNode != null)
                {
                    var atlasRect = new IntRect(rectNode.Value.Location, size);
                    resultRects.Add(new KeyValuePair<TKey, IntRect>(key, atlasRect));
                    atlasRect.Width += padding;
                    atlasRect.Height += padding;
                    SplitRect(rectNode, atlasRect.Size);

                    resultSize.X = Mathx.Max(resultSize.X, atlasRect.Right);
                    resultSize.Y = Mathx.Max(resultSize.Y, atlasRect.Bottom);
                    if (powerOf2)
                        resultSize = Pow2Size(resultSize);
                }
                else
                {
                    // We don't support having different sizes right now.. either we can fit this or we can't.
                    return false;
                }
            }

            return true;
        }

        private static LinkedListNode<IntRect> FindBestRect(LinkedList<IntRect> rects, IntVector2D size, IntVector2D curSize, bool powerOf2)
        {
            int curArea = curSize.X * curSize.Y;
            int curPerim = curSize.X + curSize.Y;

            LinkedListNode<IntRect> cur = rects.First;
            LinkedListNode<IntRect> bestRect = null;
            int bestArea = int.MaxValue, bestPerim = int.MaxValue;

            while (cur != null)
            {
                var curRect = cur.Value;
                if(curRect.Width >= size.X && curRect.Height >= size.Y)
                {
                    var curMaxSize = new IntVector2D(Mathx.Max(curSize.X, curRect.X + size.X), Mathx.Max(curSize.Y, curRect.Y + size.Y));
                    if (powerOf2)
                        curMaxSize = Pow2Size(curMaxSize);

                    int area = curMaxSize.X * curMaxSize.Y;
                    int areaDif = area - curArea;

                    int perim = curMaxSize.X + curMaxSize.Y;
                    int perimDif = perim - curPerim;
                    if (areaDif < bestArea || (areaDif == bestArea && perimDif < bestPerim))
                    {
                        bestRect = cur;
                        bestArea = areaDif;
                        bestPerim = perimDif;
                    }
                }
                cur = cur.Next;
            }

            return bestRect;
        }

        private static void SplitRect(LinkedListNode<IntRect> lln, IntVector2D size)
        {
            var rect = lln.Value;
            IntRect sideRect, restRect;
            if(rect.Width - size.X >= rect.Height - size.Y)
            {
                sideRect = new IntRect(rect.X, rect.Y + size.Y, size.X, rect.Height - size.Y);
                restRect = new IntRect(rect.X + size.X, rect.Y, rect.Width - size.X, rect.Height);
            } else
            {
                sideRect = new IntRect(rect.X + size.X, rect.Y, rect.Width - size.X, size.Y);
                restRect = new IntRect(rect.X, rect.Y + size.Y, rect.Width, rect.Height - size.Y);
            }

            var owner = lln.List;
            lln.List.Remove(lln);
            if (sideRect.Area > 0)
                InsertRect(owner, sideRect);
            if (restRect.Area > 0)
                InsertRect(owner, restRect);
        }

        private static void InsertRect(LinkedList<IntRect> rects, IntRect r)
        {
            var lln = rects.First;
            while(lln != null)
            {
                var otherRect = lln.Value;
                if(otherRect.Left == r.Left && otherRect.Right == r.Right)
                {
                    if (r.Top == otherRect.Bottom || r.Bottom == otherRect.Top)
                    {
                        rects.Remove(lln);
                        InsertRect(rects, IntRect.BoundRects(r, otherRect));
                        return;
                    }
                }
                else if(otherRect.Top == r.Top && otherRect.Bottom == r.Bottom)
                {
                    if (r.Left == otherRect.Right || r.Right == otherRect.Left)
                    {
                        rects.Remove(lln);
                        InsertRect(rects, IntRect.BoundRects(r, otherRect));
                        return;
                    }
                }

                lln = lln.Next;
            }
            
            // For ordered insertion
            int rSum = r.Width + r.Height;
            lln = rects.First;
            while(lln != null)
            {
                var otherRect = lln.Value;
                int otherSum = otherRect.Width + otherRect.Height;

                if(rSum < otherSum)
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
            return new IntVector2D(Mathx.Pow2Ceiling(size.X), Mathx.Pow2Ceiling(size.Y));
        }
    }
}
