using System;
using Halfling.Random;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="RouletteWheel{T}"/>.
	/// Clears itself and is added to the pool upon Dispose().
	/// </summary>
	public class TempRouletteWheel<T> : RouletteWheel<T>, IDisposable
	{
		static TempRouletteWheel()
		{
			ObjectPool<TempRouletteWheel<T>>.Allocator =
				() => new TempRouletteWheel<T>();
			ObjectPool<TempRouletteWheel<T>>.Deinitializer =
				obj => obj.Clear();
		}
		private TempRouletteWheel() { }

		/// <summary>
		/// Gets an empty <see cref="TempRouletteWheel{T}"/>.
		/// </summary>
		/// <returns></returns>
		public static TempRouletteWheel<T> Alloc()
		{
			return ObjectPool<TempRouletteWheel<T>>.Alloc();
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempRouletteWheel<T>>.Recycle(this);
		}
	}
}
