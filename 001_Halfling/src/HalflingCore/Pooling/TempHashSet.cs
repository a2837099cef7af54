/*
 * Pooled HashSet that is cleared when recycled. Alloc hands out an empty set, optionally filled
 * from a sequence, and Dispose returns it.
 */
using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pooling
{
    public class TempHashSet<T> : HashSet<T>, IDisposable
	{
		static TempHashSet()
        {
			ObjectPool<TempHashSet<T>>.Allocator = () => new TempHashSet<T>();
			ObjectPool<TempHashSet<T>>.Deinitializer = obj => obj.Clear();
		}

		private TempHashSet()
		{
		}

		public new static TempHashSet<T> Alloc()
        {
			return ObjectPool<TempHashSet<T>>.Alloc();
        }

		public static TempHashSet<T> Alloc(IEnumerable<T> copyFrom)
		{
			if (copyFrom == null)
			{
				throw new ArgumentNullException(nameof(copyFrom));
			}

			var hashSet = TempHashSet<T>.Alloc();
			// Repeated items in copyFrom collapse into one entry, as they do in any set.
			hashSet.AddRange(copyFrom);
			return hashSet;
		}

		public void Dispose()
        {
			ObjectPool<TempHashSet<T>>.Recycle(this);
        }
	}
}
