using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="Dictionary{TKey, TValue}"/>.
	/// Upon Dispose, clears itself and is returned to a pool for reuse.
	/// </summary>
	public class TempDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
	{
		static TempDictionary()
		{
			ObjectPool<TempDictionary<TKey, TValue>>.Allocator =
				() => new TempDictionary<TKey, TValue>();
			ObjectPool<TempDictionary<TKey, TValue>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempDictionary() { }

		/// <summary>
		/// Gets an empty <see cref="TempDictionary{TKey, TValue}"/>.
		/// </summary>
		/// <returns></returns>
		public static TempDictionary<TKey, TValue> Alloc()
		{
			return ObjectPool<TempDictionary<TKey, TValue>>.Alloc();
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempDictionary<TKey, TValue>>.Recycle(this);
		}
	}
}
