/*
 * Pooled hash sets drawn with Alloc from the current thread's pool and returned with Dispose; each
 * set is cleared when recycled, so it comes back empty.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
    public class TempHashSet<T> : HashSet<T>, IDisposable
    {
        static TempHashSet()
        {
            ObjectPool<TempHashSet<T>>.Allocator = () => new TempHashSet<T>();
            ObjectPool<TempHashSet<T>>.Deinitializer = obj => { obj.Clear(); };
        }

        private TempHashSet()
        {
        }


        public static TempHashSet<T> Alloc()
        {
            return ObjectPool<TempHashSet<T>>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempHashSet<T>>.Recycle(this);
        }
    }
}
