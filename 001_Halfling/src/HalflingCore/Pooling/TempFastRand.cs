/*
 * Pooled FastRand whose Alloc overloads give it fresh state on each reuse: from a seed, from a
 * random 64-bit seed, or from two raw state words. Dispose returns it to the pool.
 */
using System;
using Halfling.Random;

namespace Halfling.Pooling
{
    public class TempFastRand : FastRand, IDisposable
	{
		static TempFastRand()
		{
			ObjectPool<TempFastRand>.Allocator = () => new TempFastRand();
		}

		private TempFastRand() : base(0ul)
		{
		}

		public static TempFastRand Alloc(ulong seed)
        {
			var value = ObjectPool<TempFastRand>.Alloc();
			// No Deinitializer is set, so reseeding here is what drops the previous user's state.
			value.Reseed(seed);
			return value;
        }

		public static TempFastRand Alloc()
        {
			return Alloc(CryptoRand.Instance.UInt64());
        }

		public static TempFastRand Alloc(ulong a, ulong b)
        {
			var value = ObjectPool<TempFastRand>.Alloc();
			value.SetState(a, b);
			return value;
        }

		public void Dispose()
        {
            ObjectPool<TempFastRand>.Recycle(this);
        }
	}
}
