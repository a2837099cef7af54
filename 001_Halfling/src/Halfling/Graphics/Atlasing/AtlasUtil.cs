/*
 * Packs rectangles into a linked list of free space, placing the largest items first. For each
 * item, FindBestRect picks the free rectangle that least grows the used bounds. SplitRect then
 * replaces that rectangle with up to two leftover pieces. InsertRect merges those pieces with
 * matching neighbours and keeps the list ordered by width plus height, smallest first. The same
 * list can be passed to AddAtlasRects again to keep filling the remaining space.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Util;

namespace Halfling.Graphics.Atlasing
{
	public static class AtlasUtil
	{
		public static bool ComputeAtlasRects<TKey>(IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes, IntVector2D maxSize, bool powerOf2, int padding, ICollection<KeyValuePair<TKey, IntRect>> resultRects, out IntVector2D resultSize)
		{
			var availableRects = new LinkedList<IntRect>();

			// Free space is inset by padding at the left and top and ends at maxSize. Each item
			// also reserves padding on its right and bottom, so placed images are separated by
			// padding.
			availableRects.AddLast(new IntRect(new IntVector2D(padding, padding), new IntVector2D(maxSize.X - padding, maxSize.Y - padding)));

			return AddAtlasRects(sizes, powerOf2, padding, availableRects, resultRects, out resultSize);
		}

		public static bool AddAtlasRects<TKey>(IEnumerable<KeyValuePair<TKey, IntVector2D>> sizes, bool powerOf2, int padding, LinkedList<IntRect> availableRects, ICollection<KeyValuePair<TKey, IntRect>> resultRects, out IntVector2D resultSize)
		{
			if (sizes == null) throw new ArgumentNullException(nameof(sizes));
			if (availableRects == null) throw new ArgumentNullException(nameof(availableRects));
			if (resultRects == null) throw new ArgumentNullException(nameof(resultRects));

			var sortedLayoutItems = new List<KeyValuePair<TKey, IntVector2D>>(sizes);
			// Sorting is ascending by X + Y, so taking items from the end of the list places the
			// largest ones first.
			sortedLayoutItems.Sort((a, b) =>
			                       {
				                       var aSum = a.Value.X + a.Value.Y;
				                       var bSum = b.Value.X + b.Value.Y;
				                       return aSum.CompareTo(bSum);
			                       });


			resultSize = IntVector2D.Zero;

			while (sortedLayoutItems.Count > 0)
			{
				var (k, s) = sortedLayoutItems[sortedLayoutItems.Count - 1];
				sortedLayoutItems.RemoveAt(sortedLayoutItems.Count - 1);

				var ptSize = s;
				ptSize.X += padding;
				ptSize.Y += padding;

				var bestRect = FindBestRect(availableRects, ptSize, resultSize, powerOf2);

				if (bestRect != null)
				{
					var newImageRect = new IntRect(bestRect.Value.Location, s);
					resultRects.Add(new KeyValuePair<TKey, IntRect>(k, newImageRect));

					newImageRect.Width += padding;
					newImageRect.Height += padding;

					SplitRect(bestRect, newImageRect.Size);

					resultSize.X = Mathx.Max(resultSize.X, newImageRect.Right);
					resultSize.Y = Mathx.Max(resultSize.Y, newImageRect.Bottom);
					// resultSize is the padded bounding box, rounded up per axis when powerOf2 is
					// set, and it is fed to FindBestRect for the next item.
					if (powerOf2) resultSize = Pow2Size(resultSize);
				}
				else
				{
					// We've run out of space, so just fit as many sprites as we can in
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Scores every free rectangle large enough for size by how much the bounds would grow: the
		/// smallest area increase wins, then the smallest width-plus-height increase, and on a full
		/// tie the earlier, smaller rectangle is kept. It returns null when nothing fits. Example:
		/// with curSize 64x32 and a 16x16 item, a rect at (64,0) gives 80x32 (+512) and one at
		/// (0,32) gives 64x48 (+1024), so the first is chosen.
		/// </summary>
		private static LinkedListNode<IntRect> FindBestRect(LinkedList<IntRect> rects, IntVector2D size, IntVector2D curSize, bool powerOf2)
		{
			var initialArea = curSize.X * curSize.Y;
			var initialSum = curSize.X + curSize.Y;

			var curRect = rects.First;
			LinkedListNode<IntRect> bestRect = null;
			var minAreaIncrease = int.MaxValue;
			var minSumIncrease = int.MaxValue;

			while (curRect != null)
			{
				var r = curRect.Value;

				if (r.Width >= size.X && r.Height >= size.Y)
				{
					var newSize = new IntVector2D(Mathx.Max(curSize.X, r.X + size.X), Mathx.Max(curSize.Y, r.Y + size.Y));
					if (powerOf2) newSize = Pow2Size(newSize);

					// Compute the increase in area to fit the image
					var newArea = newSize.X * newSize.Y;
					var areaIncrease = newArea - initialArea;
					var newSum = newSize.X + newSize.Y;
					var sumIncrease = newSum - initialSum;

					if (areaIncrease < minAreaIncrease || (areaIncrease == minAreaIncrease && sumIncrease < minSumIncrease))
					{
						bestRect = curRect;
						minAreaIncrease = areaIncrease;
						minSumIncrease = sumIncrease;
					}
				}

				curRect = curRect.Next;
			}

			return bestRect;
		}

		/// <summary>
		/// Splits so that the leftover strip along the axis with more spare room spans the full
		/// free rectangle. Example: free 100x40 at the origin with a 30x10 item has spare width 70
		/// &gt;= spare height 30. That gives r1 = 30x30 at (0,10) and r2 = 70x40 at (30,0).
		/// Zero-area pieces are dropped.
		/// </summary>
		private static void SplitRect(LinkedListNode<IntRect> lln, IntVector2D size)
		{
			var r = lln.Value;

			// Split the leftover space into two rectangle
			var r1 = new IntRect();
			var r2 = new IntRect();

			if (r.Width - size.X >= r.Height - size.Y)
			{
				r1 = new IntRect(r.X, r.Y + size.Y, size.X, r.Height - size.Y);
				r2 = new IntRect(r.X + size.X, r.Y, r.Width - size.X, r.Height);
			}
			else
			{
				r1 = new IntRect(r.X + size.X, r.Y, r.Width - size.X, size.Y);
				r2 = new IntRect(r.X, r.Y + size.Y, r.Width, r.Height - size.Y);
			}

			// Remove the old rectangle for the free space
			// Insert the new one with one bottom and one right rectangle
			var lil = lln.List;
			lln.List.Remove(lln);
			if (r1.Area > 0) InsertRect(lil, r1);
			if (r2.Area > 0) InsertRect(lil, r2);
		}

		/// <summary>
		/// Merges r with a free rectangle that shares both edges on one axis and touches it on the
		/// other. The union is re-inserted recursively, so a chain of merges collapses into one
		/// rectangle.
		/// </summary>
		private static void InsertRect(LinkedList<IntRect> rects, IntRect r)
		{
			// try to merge with an existing IntRect
			var curRect = rects.First;
			while (curRect != null)
			{
				var cur = curRect.Value;

				if (r.Left == cur.Left && r.Right == cur.Right)
				{
					// potential T-junction
					if (r.Top == cur.Bottom || r.Bottom == cur.Top)
					{
						// need to merge
						rects.Remove(curRect);
						InsertRect(rects, IntRect.BoundRects(r, cur));
						return;
					}
				}
				else
				if (r.Top == cur.Top && r.Bottom == cur.Bottom)
				{
					// potential T-junction
					if (r.Left == cur.Right || r.Right == cur.Left)
					{
						// need to merge
						rects.Remove(curRect);
						InsertRect(rects, IntRect.BoundRects(r, cur));
						return;
					}
				}

				curRect = curRect.Next;
			}

			// insert into linked list by "best fit"
			var area = r.Width + r.Height;
			curRect = rects.First;
			while (curRect != null)
			{
				var newArea = curRect.Value.Width + curRect.Value.Height;
				if (area < newArea)
				{
					rects.AddBefore(curRect, r);
					return;
				}
				curRect = curRect.Next;
			}

			// would be the biggest rectangle so far
			rects.AddLast(r);
		}

		private static IntVector2D Pow2Size(IntVector2D size)
		{
			var w = Mathx.Pow2Ceiling(size.X);
			var h = Mathx.Pow2Ceiling(size.Y);
			return new IntVector2D(w, h);
		}

	}
}
