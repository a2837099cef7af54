/*
 * Pools fixed-length arrays, with one concurrent queue per length. Alloc takes a queued wrapper of
 * that exact length or creates a new one. Dispose zeroes the array and queues it back under its
 * own length.
 */
using System;
using System.Collections.Concurrent;


namespace Halfling.Pooling
{
    public partial class TempArray<T> : IDisposable
	{
		private TempArray(int length)
		{
			Array = new T[length];
		}

		public static TempArray<T> Alloc(int length)
		{
			ConcurrentQueue<TempArray<T>> pool = s_pools.GetOrAdd(
				length,
				s_poolFactory);

			TempArray<T> tempArray;
			if (!pool.TryDequeue(out tempArray))
			{
				tempArray = new TempArray<T>(length);
			}
			return tempArray;
		}

		public static TempArray<T> Alloc(T[] copyFrom, int copyFromStartIndex, int length)
		{
			if (copyFrom == null)
			{
				throw new ArgumentNullException(nameof(copyFrom));
			}
			
			var dstArray = TempArray<T>.Alloc(length);
			// Copies elements copyFromStartIndex through copyFromStartIndex + length - 1: start 2
			// with length 3 copies indices 2, 3 and 4.
			System.Array.Copy(copyFrom, copyFromStartIndex, dstArray.Array, 0, length);
			return dstArray;
		}

		public static TempArray<T> Alloc(T[] copyFrom)
		{
			if (copyFrom == null)
			{
				throw new ArgumentNullException(nameof(copyFrom));
			}
			
			var dstArray = TempArray<T>.Alloc(copyFrom.Length);
			copyFrom.CopyTo(dstArray.Array, 0);
			return dstArray;
		}

		public void Dispose()
		{
			// Resets every slot to default, so a later caller never sees old values and pooled
			// arrays keep no old objects reachable.
			System.Array.Clear(Array, 0, Array.Length);
			
			ConcurrentQueue<TempArray<T>> pool = s_pools.GetOrAdd(
				Array.Length,
				s_poolFactory);
			pool.Enqueue(this);
		}

        private static ConcurrentDictionary<int, ConcurrentQueue<TempArray<T>>> s_pools = new ConcurrentDictionary<int, ConcurrentQueue<TempArray<T>>>();
        /// <summary>
        /// Creates the empty queue the first time a length is seen.
        /// </summary>
        private static Func<int, ConcurrentQueue<TempArray<T>>> s_poolFactory = n => new ConcurrentQueue<TempArray<T>>();
    }
}
