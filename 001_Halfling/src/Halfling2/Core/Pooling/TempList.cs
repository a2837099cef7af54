/*
 * Pooled, reusable lists taken with Alloc and returned with Dispose; the static constructor
 * registers the allocator and a clear-on-recycle step. Overloads fill a new list by copying a
 * range or the whole of another list.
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
            ObjectPool<TempList<T>>.Deinitializer = obj => { obj.Clear(); };
        }

        private TempList()
        {
        }


        public static TempList<T> Alloc()
        {
            return ObjectPool<TempList<T>>.Alloc();
        }

        public static TempList<T> Alloc(IList<T> copyFrom, int copyFromStartIndex, int count)
        {
            if (copyFrom == null)
                throw new ArgumentNullException("copyFrom");

            var tl = Alloc();

            // Capacity is only raised, never lowered, so the list grows at most once before the
            // copy.
            tl.Capacity = Mathx.Max(count, tl.Capacity);

            // Copies copyFrom[start] through copyFrom[start + count - 1]; with start 2 and count 3
            // that is indices 2, 3 and 4.
            for (var i = 0; i < count; i++)
                tl.Add(copyFrom[i + copyFromStartIndex]);
            return tl;
        }

        public static TempList<T> Alloc(IList<T> copyFrom)
        {
            if (copyFrom == null)
                throw new ArgumentNullException("copyFrom");

            return Alloc(copyFrom, 0, copyFrom.Count);
        }

        public void Dispose()
        {
            ObjectPool<TempList<T>>.Recycle(this);
        }
    }
}
