/*
 * Pooled, reusable dictionaries: Alloc takes one from the current thread's pool and Dispose hands
 * it back. The static constructor registers the allocator and a deinitializer that clears the
 * contents on recycling, so each Alloc starts empty.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
    public class TempDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
    {
        static TempDictionary()
        {
            ObjectPool<TempDictionary<TKey, TValue>>.Allocator = () => new TempDictionary<TKey, TValue>();
            ObjectPool<TempDictionary<TKey, TValue>>.Deinitializer = obj => obj.Clear();
        }

        private TempDictionary()
        {
        }

        public static TempDictionary<TKey, TValue> Alloc()
        {
            return ObjectPool<TempDictionary<TKey, TValue>>.Alloc();
        }
        public void Dispose()
        {
            ObjectPool<TempDictionary<TKey, TValue>>.Recycle(this);
        }
    }
}
