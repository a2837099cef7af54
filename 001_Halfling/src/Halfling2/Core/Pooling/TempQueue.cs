/*
 * Pooled, reusable queues: Alloc draws from the current thread's pool, Dispose returns the queue
 * there, and recycling clears it so the next Alloc starts empty.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
    public class TempQueue<T> : Queue<T>, IDisposable
    {
        static TempQueue()
        {
            ObjectPool<TempQueue<T>>.Allocator = () => new TempQueue<T>();
            ObjectPool<TempQueue<T>>.Deinitializer = obj => obj.Clear();
        }

        private TempQueue()
        {
        }

        public static TempQueue<T> Alloc()
        {
            return ObjectPool<TempQueue<T>>.Alloc();
        }
        public void Dispose()
        {
            ObjectPool<TempQueue<T>>.Recycle(this);
        }
    }
}
