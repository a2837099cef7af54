/*
 * Pooled List that is cleared when recycled. Alloc overloads return an empty list, or one copied
 * from an indexed range, a whole IList, or any sequence. Dispose returns it.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
    public class TempList<T> : List<T>, IDisposable
	{
		static TempList()
        {
			ObjectPool<TempList<T>>.Allocator = () => new TempList<T>();
			ObjectPool<TempList<T>>.Deinitializer = obj => obj.Clear();
		}

		private TempList()
		{
		}

		public new static TempList<T> Alloc()
        {
			return ObjectPool<TempList<T>>.Alloc();
        }

		public static TempList<T> Alloc(IList<T> copyFrom, int copyFromStartIndex, int count)
        {
            if (copyFrom == null)
			{
				throw new ArgumentNullException(nameof(copyFrom));
			}
            
			var dst = TempList<T>.Alloc();
            // Grows capacity to at least count up front, so the copy loop never reallocates.
            // Capacity left over from earlier use is never reduced.
            dst.Capacity = Mathx.Max(count, dst.Capacity);
            for (int i = 0;  i < count; ++i)
            {
                // Reads from copyFrom[copyFromStartIndex] onward: start 2 with count 3 copies
                // indices 2, 3 and 4.
                dst.Add(copyFrom[i + copyFromStartIndex]);
            }
            return dst;
		}

		public static TempList<T> Alloc(IList<T> copyFrom)
		{
            if (copyFrom == null)
			{
				throw new ArgumentNullException(nameof(copyFrom));
			}
            
			return TempList<T>.Alloc(copyFrom, 0, copyFrom.Count);
		}

		public static TempList<T> Alloc(IEnumerable<T> copyFrom)
		{
            if (copyFrom == null)
			{
				throw new ArgumentNullException(nameof(copyFrom));
			}
            
			var list = TempList<T>.Alloc();
            // Used for sequences without an indexer; a List or array argument binds to the IList
            // overload instead.
            list.AddRange(copyFrom);
			return list;
        }

		public void Dispose()
        {
			ObjectPool<TempList<T>>.Recycle(this);
        }
	}
}
