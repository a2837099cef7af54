using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using System;

namespace Halfling.Random
{
    /// <summary>
    /// A fast, non-cryptography-secure random number generator invented by George Marsaglia.
    /// </summary>
    /// <seealso href="https://en.wikipedia.org/wiki/Multiply-with-carry"/>
    [ReflectiveSerialization(Explicit = true)]
    public partial class FastRand : Rand, ICloneable
    {
        /// <summary>
        /// Initializes a new pseudo random number generator (PRNG) with a seed value from CryptoRand.Instance.
        /// </summary>
        /// <seealso cref="CryptoRand"/>
        public FastRand()
        {
            _lockObj = new LockObject();
            Reseed(CryptoRand.Instance.UInt64());
        }

        /// <summary>
        /// Initializes a new pseudo random number generator (PRNG) with the specified seed value.
        /// </summary>
        /// <param name="seed">The seed value to use.</param>
        public FastRand(ulong seed)
        {
            _lockObj = new LockObject();
            Reseed(seed);
        }

        /// <summary>
        /// Initializes a new pseudo random number generator (PRNG) with the specified state values.
        /// </summary>
        /// <param name="a">The first state value to use.</param>
        /// <param name="b">The second state value to use.</param>
        public FastRand(ulong a, ulong b)
        {
            _lockObj = new LockObject();
            _a = a;
            _b = b;
        }

        /// <summary>
        /// Gets the current state values.
        /// </summary>
        public void GetState(out ulong a, out ulong b)
        {
            lock (_lockObj)
            {
                a = _a;
                b = _b;
            }
        }

        /// <summary>
        /// Sets the current state values.
        /// </summary>
        public void SetState(ulong a, ulong b)
        {
            lock (_lockObj)
            {
                _a = a;
                _b = b;
            }
        }

        object ICloneable.Clone() { return Clone(); }

        public FastRand Clone()
        {
            ulong a, b;
            GetState(out a, out b);

            return new FastRand(a, b);
        }

        /// <summary>
        /// Reinitializes the state of this PRNG based upon the supplied seed value.
        /// </summary>
        /// <param name="seed">The seed value to use.</param>
        public void Reseed(ulong seed)
        {
            lock (_lockObj)
            {
                _b = 1;
                _a = 4101842887655102017UL ^ seed;

                _a ^= _a >> 17;
                _b = 4294957665U * (_b & 0xffffffff) + (_b >> 32);
                _a ^= _a << 31;
                _a ^= _a >> 8;
                _b = _a ^ _b;
                _a ^= _a >> 17;
                _b = 4294957665U * (_b & 0xffffffff) + (_b >> 32);
                _a ^= _a << 31;
                _a ^= _a >> 8;
                _a ^= _b;
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="ULong"/>. Returns a value in the range [<seealso cref="ULong.MinValue"/>, <seealso cref="ULong.MaxValue"/>]
        /// </summary>
        public override ulong UInt64()
        {
            lock (_lockObj)
            {
                _a ^= _a >> 17;
                _b = 4294957665U * (_b & 0xffffffff) + (_b >> 32);
                _a ^= _a << 31;
                _a ^= _a >> 8;
                return _a ^ _b;
            }
        }
    }
}
