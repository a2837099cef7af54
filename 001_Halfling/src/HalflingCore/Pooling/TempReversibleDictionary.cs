/*
 * Pooled ReversibleDictionary taken with Alloc and recycled by Dispose. The Deinitializer clears
 * it before it goes back on the stack.
 */
using System;
using Halfling.Collections;

namespace Halfling.Pooling
{
    public class TempReversibleDictionary<TKey, TValue> : ReversibleDictionary<TKey, TValue>, IDisposable
	{
		static TempReversibleDictionary()
        {
			ObjectPool<TempReversibleDictionary<TKey, TValue>>.Allocator = () => new TempReversibleDictionary<TKey, TValue>();
			ObjectPool<TempReversibleDictionary<TKey, TValue>>.Deinitializer = obj => obj.Clear();
		}

		/// <summary>
		/// Private, so every instance comes from the pool's Allocator through Alloc.
		/// </summary>
		private TempReversibleDictionary()
		{
		}

		public new static TempReversibleDictionary<TKey, TValue> Alloc()
        {
			return ObjectPool<TempReversibleDictionary<TKey, TValue>>.Alloc();
        }

		public void Dispose()
        {
			ObjectPool<TempReversibleDictionary<TKey, TValue>>.Recycle(this);
        }
	}
}
