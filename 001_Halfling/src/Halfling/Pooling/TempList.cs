using System;
using System.Collections.Generic;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="List{T}"/>.
	/// </summary>
	public class TempList<T> : List<T>, IDisposable
	{
		static TempList()
		{
			ObjectPool<TempList<T>>.Allocator =
				() => new TempList<T>();
			ObjectPool<TempList<T>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempList() { }

		/// <summary>
		/// Gets an empty List.
		/// </summary>
		/// <returns></returns>
		public static TempList<T> Alloc()
		{
			return ObjectPool<TempList<T>>.Alloc();
		}

		/// <summary>
		/// Gets an empty <see cref="TempList{T}"/> and copies the given range into it.
		/// </summary>
		public static TempList<T> Alloc(IList<T> copyFrom, int copyFromStartIndex, int count)
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

			var result = Alloc();
			result.Capacity = Mathx.Max(count, result.Capacity);
			for (int i = 0; i < count; i++)
				result.Add(copyFrom[i + copyFromStartIndex]);
			return result;
		}

		/// <summary>
		/// Gets an empty <see cref="TempList{T}"/> and copies the given range into it.
		/// </summary>
		public static TempList<T> Alloc(IList<T> copyFrom)
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

			return Alloc(copyFrom, 0, copyFrom.Count);
		}

		/// <summary>
		/// Gets an empty <see cref="TempList{T}"/> and copies the given values into it.
		/// </summary>
		public static TempList<T> Alloc(IEnumerable<T> copyFrom)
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
			ObjectPool<TempList<T>>.Recycle(this);
		}
	}
}
