namespace Halfling.Graphics.Atlasing
{
    using Halfling.Geometry;
    using System;
    using System.Collections.Generic;
    using static GlobalExtensions;

    /// <summary>
    /// Provides several utility functions for atlasing.
    /// </summary>
    public static class AtlasUtil
    {
        /// <summary>
        /// Computes an arrangement of quads within the specified maximum atlas size.
        /// </summary>
        /// <typeparam name="TKey">The type of key used within the given collection of sizes.</typeparam>
        /// <param name="sizes">The size of each quad to be arranged.</param>
        /// <param name="maxSize">The maximum allowed size in pixels of the total atlas.</param>
        /// <param name="padding">The amount of padding to add around each quad.</param>
        /// <param name="resultRects">A list of rectangles that defines the location of each quad within the atlas.</param>
        /// <param name="resultSize">The resulting size of the produced atlas.</param>
        /// <returns>Whether or not the specified quads can be arranged within the atlas size.</returns>
        /// <remarks>The algorithm is greedy and not guaranteed to compute the N<sup>2</sup> optimum solution.</remarks>
        public static bool ComputeAtlasRects<TKey>(
            IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes,
            IntVector2D maxSize,
            bool powerOf2,
            int padding,
            ICollection<KeyValuePair<TKey, IntRect>> resultRects,
            out IntVector2D resultSize)
        {
            var list = new LinkedList<IntRect>();
            list.AddLast(new IntRect(new IntVector2D(padding, padding), new IntVector2D(maxSize.X - padding, maxSize.Y - padding)));
            return AddAtlasRects(sizes, powerOf2, padding, list, resultRects, out resultSize);
        }

        /// <summary>
        /// Computes an arrangement of quads within the specified maximum atlas size, and a list of available rects.
        /// </summary>
        /// <typeparam name="TKey">The type of key used within the given collection of sizes.</typeparam>
        /// <param name="sizes">The size of each quad to be arranged.</param>
        /// <param name="powerOf2">Specifies whether or not to expand generated atlases to a power of 2 size.</param>
        /// <param name="padding">The amount of padding to add around each quad.</param>
        /// <param name="availableRects">A list of rectangles within which to arrange the quads.</param>
        /// <param name="resultRects">A list of rectangles that defines the location of each quad within the atlas.</param>
        /// <param name="resultSize">The resulting size of the produced atlas.</param>
        /// <returns>Whether or not the specified quads can be arranged within the atlas size.</returns>
        /// <remarks>The algorithm is greedy and not guaranteed to compute the N<sup>2</sup> optimum solution.</remarks>
        public static bool AddAtlasRects<TKey>(
            IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes,
            bool powerOf2,
            int padding,
            LinkedList<IntRect> availableRects,
            ICollection<KeyValuePair<TKey, IntRect>> resultRects,
            out IntVector2D resultSize)
        {
            if (sizes == null)
                throw new ArgumentNullException(nameof(sizes));

            if (availableRects == null)
                throw new ArgumentNullException(nameof(availableRects));

            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));

            var sortedSizes = new List<KeyValuePair<TKey, IntVector2D>>(sizes);
            sortedSizes.Sort((a, b) => (a.Value.X + a.Value.Y).CompareTo(b.Value.X + b.Value.Y));

            resultSize = IntVector2D.Zero;

            while (sortedSizes.Count > 0)
            {
                var (key, size) = sortedSizes[sortedSizes.Count - 1];
                sortedSizes.RemoveAt(sortedSizes.Count - 1);
                var nextSize = size;
                nextSize.X += padding;
                nextSize.Y += padding;
                var bestRect = FindBestRect(availableRects, nextSize, resultSize, powerOf2);
                if (bestRect != null)
                {
                    var rect = new IntRect(bestRect.Value.Location, size);
                    resultRects.Add(new KeyValuePair<TKey, IntRect>(key, rect));
                    rect.Width += padding;
                    rect.Height += padding;
                    SplitRect(bestRect, rect.Size);
                    resultSize.X = Mathx.Max(resultSize.X, rect.Right);
                    resultSize.Y = Mathx.Max(resultSize.Y, rect.Bottom);
                    if (powerOf2)
                        resultSize = Pow2Size(resultSize);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        private static LinkedListNode<IntRect> FindBestRect(
            LinkedList<IntRect> rects,
            IntVector2D size,
            IntVector2D curSize,
            bool powerOf2)
        {
            var curArea = curSize.X * curSize.Y;
            var curDiam = curSize.X + curSize.Y;

            LinkedListNode<IntRect> bestRect = rects.First;
            LinkedListNode<IntRect> outputRect = null;
            var bestAdditionalArea = int.MaxValue;
            var bestAdditionalDiam = int.MaxValue;

            for (; bestRect != null; bestRect = bestRect.Next)
            {
                var value = bestRect.Value;
                if (value.Width >= size.X && value.Height >= size.Y)
                {
                    var newSize = new IntVector2D(Mathx.Max(curSize.X, value.X + size.X), Mathx.Max(curSize.Y, value.Y + size.Y));
                    if (powerOf2)
                        newSize = Pow2Size(newSize);
                    var newArea = newSize.X * newSize.Y;
                    var areaDiff = newArea - curArea;
                    var newDimm = newSize.X + newSize.Y;
                    var dimmDiff = newDimm - curDiam;
                    if (areaDiff < bestAdditionalArea || ((areaDiff == bestAdditionalArea) && dimmDiff < bestAdditionalDiam))
                    {
                        outputRect = bestRect;
                        bestAdditionalArea = areaDiff;
                        bestAdditionalDiam = dimmDiff;
                    }
                }
            }

            return outputRect;
        }

        private static void SplitRect(LinkedListNode<IntRect> lln, IntVector2D size)
        {
            var rect = lln.Value;
            IntRect sr1;
            IntRect sr2;
            if (rect.Width - size.X >= rect.Height - size.Y)
            {
                sr1 = new IntRect(
                    rect.X,
                    rect.Y + size.Y,
                    size.X,
                    rect.Height - size.Y);
                sr2 = new IntRect(
                    rect.X + size.X,
                    rect.Y,
                    rect.Width - size.X,
                    rect.Height);
            }
            else
            {
                sr1 = new IntRect(
                    rect.X + size.X,
                    rect.Y,
                    rect.Width - size.X,
                    size.Y);
                sr2 = new IntRect(
                    rect.X,
                    rect.Y + size.Y,
                    rect.Width,
                    rect.Height - size.Y);
            }

            var rects = lln.List;
            lln.List.Remove(lln);
            if (sr1.Area > 0)
                InsertRect(rects, sr1);
            if (sr2.Area > 0)
                InsertRect(rects, sr2);
        }

        private static void InsertRect(LinkedList<IntRect> rects, IntRect r)
        {
            var lln = rects.First;
            for (; lln != null; lln = lln.Next)
            {
                var rn = lln.Value;
                if (r.Left == rn.Left && r.Right == rn.Right)
                {
                    if (r.Top == rn.Bottom || r.Bottom == rn.Top)
                    {
                        rects.Remove(lln);
                        InsertRect(rects, IntRect.BoundRects(r, rn));
                        return;
                    }
                }
                else if (r.Top == rn.Top && r.Bottom == rn.Bottom)
                {
                    if (r.Left == rn.Right || r.Right == rn.Left)
                    {
                        rects.Remove(lln);
                        InsertRect(rects, IntRect.BoundRects(r, rn));
                        return;
                    }
                }
            }
            var s = r.Width + r.Height;
            lln = rects.First;
            for (; lln != null; lln = lln.Next)
            {
                var ss = lln.Value.Width + lln.Value.Height;
                if (s < ss)
                {
                    rects.AddBefore(lln, r);
                    return;
                }
            }
            rects.AddLast(r);
        }

        private static IntVector2D Pow2Size(IntVector2D size)
            => new IntVector2D(Mathx.Pow2Ceiling(size.X), Mathx.Pow2Ceiling(size.Y));
    }
}
