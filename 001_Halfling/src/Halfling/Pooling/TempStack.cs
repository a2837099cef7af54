using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="Stack{T}"/>.
	/// Upon Dispose, clears itself and is returned to a pool for reuse.
	/// </summary>
	public class TempStack<T> : Stack<T>, IDisposable
	{
		static TempStack()
		{
			ObjectPool<TempStack<T>>.Allocator =
				() => new TempStack<T>();
			ObjectPool<TempStack<T>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempStack() { }

		/// <summary>
		/// Gets an empty <see cref="TempStack{T}"/>.
		/// </summary>
		/// <returns></returns>
		public static TempStack<T> Alloc()
		{
			return ObjectPool<TempStack<T>>.Alloc();
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempStack<T>>.Recycle(this);
		}
	}
}
