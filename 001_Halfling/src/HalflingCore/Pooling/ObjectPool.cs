/*
 * Keeps a locked stack of reusable instances per type. Alloc pops one, or builds new ones through
 * Allocator, then runs Initializer on it. Recycle runs Deinitializer and pushes the object back.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
    public static partial class ObjectPool<T>
        where T : class
    {
        static ObjectPool()
        {
            NewBatchCount = 1;
        }

        public static T Alloc()
		{
			if (Allocator == null)
			{
				throw new InvalidOperationException("Must first set the static Allocator property before calling Alloc().");
			}

			T obj;
			lock (s_pool)
			{
				if (s_pool.Count == 0)
				{
					// Builds NewBatchCount - 1 spares plus the one returned: with 4, three stay
					// pooled; with the default of 1, none do. The nested lock is reentrant, so it
					// cannot deadlock here.
					AddNewBatch(NewBatchCount - 1);
	                obj = Allocator();
				}
				else
				{
					obj = s_pool.Pop();
				}
			}
			// Runs outside the lock and may replace obj through the ref parameter.
			Initializer?.Invoke(ref obj);
			
            return obj;
		}

        public static void Recycle(T obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(nameof(obj));
			}
			Deinitializer?.Invoke(obj);

            lock (s_pool)
            {
			    s_pool.Push(obj);
            }
		}

        private static void AddNewBatch(int count)
        {
            lock (s_pool)
            {
                for (int i = 0; i < count; ++i)
                {
                    s_pool.Push(Allocator());
                }
            }
        }

        private static Stack<T> s_pool = new Stack<T>();
    }
}
