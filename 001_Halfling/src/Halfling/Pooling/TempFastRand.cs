using System;
using Halfling.Random;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="FastRand"/> random number generator.
	/// Recycles itself when Dispose() is called.
	/// </summary>
	public class TempFastRand : FastRand, IDisposable
	{
		static TempFastRand()
		{
			ObjectPool<TempFastRand>.Allocator = () => new TempFastRand();
		}
		private TempFastRand() : base(0) { }

		/// <summary>
		/// Allocates a new random number generator with the given seed.
		/// Will not be the same as any previous random number generator.
		/// </summary>
		/// <param name="seed"></param>
		/// <returns></returns>
		public static TempFastRand Alloc(ulong seed)
		{
			var rand = ObjectPool<TempFastRand>.Alloc();
			rand.Reseed(seed);
			return rand;
		}

		/// <summary>
		/// Allocates a new random number generator (same is if passed a randomly-generated seed using <see cref="Alloc(ulong)"/>).
		/// Will not be the same as any previous random number generator.
		/// </summary>
		/// <returns></returns>
		public static TempFastRand Alloc()
		{
			return Alloc(CryptoRand.Instance.UInt64());
		}

		public static TempFastRand Alloc(ulong a, ulong b)
		{
			var rand = ObjectPool<TempFastRand>.Alloc();
			rand.SetState(a, b);
			return rand;
		}

		/// <summary>
		/// Recycles this object.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempFastRand>.Recycle(this);
		}
	}
}
