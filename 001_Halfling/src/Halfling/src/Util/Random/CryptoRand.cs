using Halfling.Pooling;
using System;
using System.Security.Cryptography;

namespace Halfling.Random
{
    /// <summary>
    /// High quality but slow pseudo-random number generator which is cryptographically secure.
    /// </summary>
    public class CryptoRand : Rand
    {
        private readonly RNGCryptoServiceProvider _rng;
        public static readonly CryptoRand Instance;

        static CryptoRand()
        {
            Instance = new CryptoRand();
        }

        private CryptoRand()
        {
            _rng = new RNGCryptoServiceProvider();
        }

        /// <summary>
        /// Generates a signed byte.
        /// </summary>
        public override sbyte Int8()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(1))
            {
                FillBytes(buf.Array);
                return unchecked((sbyte)buf.Array[0]);
            }
        }

        /// <summary>
        /// Generates an unsigned byte.
        /// </summary>
        public override byte UInt8()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(1))
            {
                FillBytes(buf.Array);
                return buf.Array[0];
            }
        }

        /// <summary>
        /// Generates a signed 16-bit integer.
        /// </summary>
        public override short Int16()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(2))
            {
                FillBytes(buf.Array);
                return BitConverter.ToInt16(buf.Array, 0);
            }
        }

        /// <summary>
        /// Generates an unsigned 16-bit integer.
        /// </summary>
        public override ushort UInt16()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(2))
            {
                FillBytes(buf.Array);
                return BitConverter.ToUInt16(buf.Array, 0);
            }
        }

        /// <summary>
        /// Generates a signed 32-bit integer.
        /// </summary>
        public override int Int32()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(4))
            {
                FillBytes(buf.Array);
                return BitConverter.ToInt32(buf.Array, 0);
            }
        }

        /// <summary>
        /// Generates an unsigned 32-bit integer.
        /// </summary>
        public override uint UInt32()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(4))
            {
                FillBytes(buf.Array);
                return BitConverter.ToUInt32(buf.Array, 0);
            }
        }

        /// <summary>
        /// Generates a signed 64-bit integer.
        /// </summary>
        public override long Int64()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(8))
            {
                FillBytes(buf.Array);
                return BitConverter.ToInt64(buf.Array, 0);
            }
        }

        /// <summary>
        /// Generates an unsigned 64-bit integer.
        /// </summary>
        public override ulong UInt64()
        {
            using (TempArray<byte> buf = TempArray<byte>.Alloc(8))
            {
                FillBytes(buf.Array);
                return BitConverter.ToUInt64(buf.Array, 0);
            }
        }

        /// <summary>
        /// Generates a random boolean value.
        /// </summary>
        public override bool Boolean()
        {
            return UInt8() < 128;
        }

        /// <summary>
        /// Fills the specified byte array with random numbers.
        /// </summary>
        public override void FillBytes(byte[] buf, int index, int count)
        {
            lock (_rng)
            {
                _rng.GetBytes(buf, index, count);
            }
        }
    }
}
