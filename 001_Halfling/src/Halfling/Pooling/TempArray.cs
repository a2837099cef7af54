using System;
using System.Collections.Concurrent;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary array of the given length.
	/// Very useful for temporarily converting between List and Array.
	/// </summary>
	/// <remarks>
	/// Internally this is based on arrays of different sizes being pooled, one pool per size.
	/// </remarks>
	public partial class TempArray<T> : IDisposable
	{
		private static readonly ConcurrentDictionary<int, ConcurrentQueue<TempArray<T>>> s_pools =
			new ConcurrentDictionary<int, ConcurrentQueue<TempArray<T>>>();
		private static readonly Func<int, ConcurrentQueue<TempArray<T>>> s_poolFactory =
			n => new ConcurrentQueue<TempArray<T>>();

		private TempArray(int length) { Array = new T[length]; }

		/// <summary>
		/// Gets a new TempArray of the given length.
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		public static TempArray<T> Alloc(int length)
		{
			// Get a pool (or create it, if first use).
			var pool = s_pools.GetOrAdd(length, s_poolFactory);

			// Try to get an array from the pool (or null, if it's empty).
			TempArray<T> array;
			if (!pool.TryDequeue(out array))
				array = new TempArray<T>(length);

			// Should always be true.
			Debug.Assert(array.Array.Length == length);

			// Return the (possibly new) array.
			return array;
		}

		/// <summary>
		/// Gets a new TempArray of the given length, and copies an existing range into it.
		/// </summary>
		public static TempArray<T> Alloc(T[] copyFrom, int copyFromStartIndex, int length)
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

			var result = Alloc(length);
			System.Array.Copy(copyFrom, copyFromStartIndex, result.Array, 0, length);
			return result;
		}

		/// <summary>
		/// Gets a new TempArray of the same length as the given array, and copies its values into it.
		/// </summary>
		public static TempArray<T> Alloc(T[] copyFrom)
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

			var result = Alloc(copyFrom.Length);
			copyFrom.CopyTo(result.Array, 0);
			return result;
		}

		/// <summary>
		/// Recycles this so it can be used again.
		/// </summary>
		public void Dispose()
		{
			// Clear the array.
			System.Array.Clear(Array, 0, Array.Length);

			// Recycle it.
			var pool = s_pools.GetOrAdd(Array.Length, s_poolFactory);
			pool.Enqueue(this);
		}
	}
}
