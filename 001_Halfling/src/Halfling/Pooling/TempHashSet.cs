using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="HashSet{T}"/>.
	/// </summary>
	public class TempHashSet<T> : HashSet<T>, IDisposable
	{
		static TempHashSet()
		{
			ObjectPool<TempHashSet<T>>.Allocator =
				() => new TempHashSet<T>();
			ObjectPool<TempHashSet<T>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempHashSet() { }

		/// <summary>
		/// Gets an empty <see cref="TempHashSet{T}"/>.
		/// </summary>
		/// <returns></returns>
		public static TempHashSet<T> Alloc()
		{
			return ObjectPool<TempHashSet<T>>.Alloc();
		}

		/// <summary>
		/// Gets a <see cref="TempHashSet{T}"/> and copies the given values into it.
		/// </summary>
		/// <returns></returns>
		public static TempHashSet<T> Alloc(IEnumerable<T> copyFrom)
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

			var result = Alloc();
			result.AddRange(copyFrom);
			return result;
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempHashSet<T>>.Recycle(this);
		}
	}
}
