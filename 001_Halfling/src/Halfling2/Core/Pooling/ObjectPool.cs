/*
 * Keeps a separate stack of spare objects for each thread and each T, filled by the static
 * Allocator delegate, which must be set before Alloc. Alloc pops a spare or, when the stack is
 * empty, allocates a new batch. Initializer runs on each object handed out and Deinitializer on
 * each object recycled.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Halfling.Pooling
{
    public static partial class ObjectPool<T> where T : class
    {
        public static T Alloc()
        {
            if (Allocator == null)
                throw new InvalidOperationException(
                    "Must first set the static Allocator property before calling Alloc().");

            T obj;
            var pool = _pool.Value;
            if (pool.Count == 0)
            {
                // With NewBatchCount 4, three objects go onto the stack and a fourth is returned
                // directly; at 1 or below nothing is stacked.
                AddNewBatch(NewBatchCount - 1);
                obj = Allocator();
            }
            else
            {
                obj = pool.Pop();
            }

            Initializer?.Invoke(ref obj);

            return obj;
        }

        public static void Recycle(T obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            Deinitializer?.Invoke(obj);

            var pool = _pool.Value;
            pool.Push(obj);
        }

        private static void AddNewBatch(int count)
        {
            var pool = _pool.Value;
            for (var i = 0; i < count; i++)
                pool.Push(Allocator());
        }


        private static readonly ThreadLocal<Stack<T>> _pool = new ThreadLocal<Stack<T>>(() => new Stack<T>());
        public static int NewBatchCount = 1;
    }
}
