using System;
using Halfling.Performance;
using Halfling.Serialization;

namespace Halfling.Random
{
	/// <summary>
	/// Generates pseudorandom numbers by combining a xorshift generator with a multiply-with-carry generator. Can be used
	/// concurrently (in truth, fully multithreaded), but only with some additional overhead due to the locks.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public class FastRand : Rand, ICloneable<FastRand>, ICloneable
	{
		[Serial(Alias = "A")] private ulong _a;
		[Serial(Alias = "B")] private ulong _b;
		private readonly LockObject _lockObj = new LockObject();

		public FastRand()
		{
			Reseed((ulong)CryptoRand.Instance.Int64());
		}

		public FastRand(ulong seed)
		{
			Reseed(seed);
		}

		public FastRand(ulong a, ulong b)
		{
			_a = a;
			_b = b;
		}

		public void GetState(out ulong a, out ulong b)
		{
			lock(_lockObj)
			{
				a = _a;
				b = _b;
			}
		}

		public void SetState(ulong a, ulong b)
		{
			lock (_lockObj)
			{
				_a = a;
				_b = b;
			}
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public FastRand Clone()
		{
			GetState(out ulong a, out ulong b);
			return new FastRand(a, b);
		}

		public void Reseed(ulong seed)
		{
			lock (_lockObj)
			{
				_b = 1;
				_a = 4101842887655102017UL ^ seed;

				_a ^= _a >> 17;
				_b = 0xFFFFDA61 * (_b & 0xFFFFFFFF) + (_b >> 32);
				_a ^= _a << 31;
				_a ^= _a >> 8;
				_b = _a ^ _b;

				_a ^= _a >> 17;

				_b = 0xFFFFDA61 * (_b & 0xFFFFFFFF) + (_b >> 32);
				_a ^= _a << 31;
				_a ^= _a >> 8;

				_a ^= _b;
			}
		}

		/// <summary>
		/// Generates an unsigned 64-bit integer (the bits of <see cref="Int64()"/>).
		/// </summary>
		public override ulong UInt64()
		{
			return unchecked((ulong)Int64());
		}

		public override long Int64()
		{
			lock(_lockObj)
			{
				_a ^= _a >> 17;
				_b = 0xFFFFDA61 * (_b & 0xFFFFFFFF) + (_b >> 32);
				_a ^= _a << 31;
				_a ^= _a >> 8;

				unchecked
				{
					ulong output = _a ^ _b;
					return (long) output;
				}
			}
		}
	}
}
