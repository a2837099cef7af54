using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;

namespace Halfling.Random
{
    /// <summary>
    /// High performance but low quality pseudo-random number generator.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public class FastRand : Rand, ICloneable
    {
        private ulong _a;
        private ulong _b;

        private readonly LockObject _lockObj;

        /// <summary>
        /// Initializes a FastRand instance using a random seed.
        /// </summary>
        public FastRand()
        {
            _lockObj = new LockObject();
            Reseed(CryptoRand.Instance.UInt64());
        }

        /// <summary>
        /// Initializes a FastRand instance using the specified seed.
        /// </summary>
        public FastRand(ulong seed)
        {
            _lockObj = new LockObject();
            Reseed(seed);
        }

        /// <summary>
        /// Returns the current generator state.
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
        /// Constructs a new instance from a given generator state.
        /// </summary>
        public FastRand(ulong a, ulong b)
        {
            _lockObj = new LockObject();
            _a = a;
            _b = b;
        }

        /// <summary>
        /// Sets the generator state.
        /// </summary>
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

        /// <summary>
        /// Clones the random number generator, so that both copies will generate the same number sequence.
        /// </summary>
        public FastRand Clone()
        {
            ulong a, b;
            GetState(out a, out b);
            return new FastRand(a, b);
        }

        /// <summary>
        /// Fills the generator with new bits.
        /// </summary>
        public void Reseed(ulong seed)
        {
            lock (_lockObj)
            {
                ulong a = 4101842887655102017, b = 1; // constants

                a ^= seed;

                a ^= a >> 17;
                b = 4294957665 * (b & 0xFFFFFFFF) + (b >> 32);
                a ^= a << 31;
                a ^= a >> 8;
                b = a ^ b;
                a ^= a >> 17;
                b = 4294957665 * (b & 0xFFFFFFFF) + (b >> 32);
                a ^= a << 31;
                a ^= a >> 8;
                a ^= b;

                _a = a; _b = b;
            }
        }

        /// <summary>
        /// Generates an unsigned 64-bit integer.
        /// </summary>
        public override ulong UInt64()
        {
            lock (_lockObj)
            {
                ulong a, b, result;

                a = _a;
                b = _b;

                a ^= a >> 17;
                b = 4294957665 * (b & 0xFFFFFFFF) + (b >> 32);
                a ^= a << 31;
                a ^= a >> 8;

                result = a ^ b;

                _a = a;
                _b = b;

                return result;
            }
        }
    }
}
