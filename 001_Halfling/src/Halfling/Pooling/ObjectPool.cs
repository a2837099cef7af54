using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
	/// <summary>
	/// Stores a pile of temporary objects that can be repeatedly reused.
	/// </summary>
	public static partial class ObjectPool<T> where T : class
	{
		private static Stack<T> s_pool = new Stack<T>();

		static ObjectPool()
		{
			NewBatchCount = 1;
		}

		/// <summary>
		/// Gets the next object from the pool, or creates one if the pool is empty.
		/// </summary>
		/// <returns></returns>
		public static T Alloc()
		{
			if (Allocator == null)
				throw new InvalidOperationException("Must first set the static Allocator property before calling Alloc().");

			// Need a lock because this could be called from multiple threads.
			T result;
			lock (s_pool)
			{
				if (s_pool.Count == 0)
				{
					// Allocate a new batch.
					AddNewBatch(NewBatchCount - 1);

					// Allocate a single new value directly.
					result = Allocator();
				}
				else
				{
					result = s_pool.Pop();
				}
			}

			// Now do (possibly expensive) reinitialization.
			Initializer?.Invoke(ref result);

			return result;
		}

		/// <summary>
		/// Returns the given target to the pool so it can be reused.
		/// </summary>
		/// <param name="obj"></param>
		public static void Recycle(T obj)
		{
			if (obj == null) throw new ArgumentNullException(nameof(obj));

			Deinitializer?.Invoke(obj);

			// Need a lock because this could be called from multiple threads.
			lock (s_pool)
			{
				s_pool.Push(obj);
			}
		}

		private static void AddNewBatch(int count)
		{
			// Need a lock because this could be called from multiple threads.
			lock (s_pool)
			{
				for (int i = 0; i < count; i++)
				{
					s_pool.Push(Allocator());
				}
			}
		}
	}
}
