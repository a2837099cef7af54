using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="Queue{T}"/>.
	/// Upon Dispose, clears itself and is returned to a pool for reuse.
	/// </summary>
	public class TempQueue<T> : Queue<T>, IDisposable
	{
		static TempQueue()
		{
			ObjectPool<TempQueue<T>>.Allocator =
				() => new TempQueue<T>();
			ObjectPool<TempQueue<T>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempQueue() { }

		/// <summary>
		/// Gets an empty <see cref="TempQueue{T}"/>.
		/// </summary>
		/// <returns></returns>
		public static TempQueue<T> Alloc()
		{
			return ObjectPool<TempQueue<T>>.Alloc();
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempQueue<T>>.Recycle(this);
		}
	}
}
