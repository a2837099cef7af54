using System;
using Halfling.Collections;

// ReSharper disable once CheckNamespace

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary dictionary.
	/// </summary>
	public class TempReversibleDictionary<TKey, TValue> : ReversibleDictionary<TKey, TValue>, IDisposable
	{
		static TempReversibleDictionary()
		{
			ObjectPool<TempReversibleDictionary<TKey, TValue>>.Allocator =
				() => new TempReversibleDictionary<TKey, TValue>();
			ObjectPool<TempReversibleDictionary<TKey, TValue>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempReversibleDictionary() { }

		/// <summary>
		/// Gets an empty <see cref="TempReversibleDictionary{TKey, TValue}"/>.
		/// </summary>
		/// <returns></returns>
		public static TempReversibleDictionary<TKey, TValue> Alloc()
		{
			return ObjectPool<TempReversibleDictionary<TKey, TValue>>.Alloc();
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempReversibleDictionary<TKey, TValue>>.Recycle(this);
		}
	}
}
