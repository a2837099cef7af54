using Halfling.Pooling;
using System;
using System.Security.Cryptography;

namespace Halfling.Random
{
    /// <summary>
    ///  A cryptography-secure random number generator based upon .NET's RNGCryptoServiceProvider.
    /// </summary>
    public partial class CryptoRand : Rand
    {
        private CryptoRand()
        {
            _rng = new RNGCryptoServiceProvider();
        }

        static CryptoRand()
        {
            Instance = new CryptoRand();
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Sbyte"/>. Returns a value in the range [<seealso cref="Sbyte.MinValue"/>, <seealso cref="Sbyte.MaxValue"/>]
        /// </summary>
        public override sbyte Int8()
        {
            using (var buf = TempArray<byte>.Alloc(1))
            {
                FillBytes(buf.Array);
                return (sbyte)buf.Array[0];
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Byte"/>. Returns a value in the range [<seealso cref="Byte.MinValue"/>, <seealso cref="Byte.MaxValue"/>]
        /// </summary>
        public override byte UInt8()
        {
            using (var buf = TempArray<byte>.Alloc(1))
            {
                FillBytes(buf.Array);
                return buf.Array[0];
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Short"/>. Returns a value in the range [<seealso cref="Short.MinValue"/>, <seealso cref="Short.MaxValue"/>]
        /// </summary>
        public override short Int16()
        {
            using (var buf = TempArray<byte>.Alloc(2))
            {
                FillBytes(buf.Array);
                return BitConverter.ToInt16(buf.Array, 0);
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="UShort"/>. Returns a value in the range [<seealso cref="UShort.MinValue"/>, <seealso cref="UShort.MaxValue"/>]
        /// </summary>
        public override ushort UInt16()
        {
            using (var buf = TempArray<byte>.Alloc(2))
            {
                FillBytes(buf.Array);
                return BitConverter.ToUInt16(buf.Array, 0);
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Int"/>. Returns a value in the range [<seealso cref="Int.MinValue"/>, <seealso cref="Int.MaxValue"/>]
        /// </summary>
        public override int Int32()
        {
            using (var buf = TempArray<byte>.Alloc(4))
            {
                FillBytes(buf.Array);
                return BitConverter.ToInt32(buf.Array, 0);
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="UInt"/>. Returns a value in the range [<seealso cref="UInt.MinValue"/>, <seealso cref="UInt.MaxValue"/>]
        /// </summary>
        public override uint UInt32()
        {
            using (var buf = TempArray<byte>.Alloc(4))
            {
                FillBytes(buf.Array);
                return BitConverter.ToUInt32(buf.Array, 0);
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Long"/>. Returns a value in the range [<seealso cref="Long.MinValue"/>, <seealso cref="Long.MaxValue"/>]
        /// </summary>
        public override long Int64()
        {
            using (var buf = TempArray<byte>.Alloc(8))
            {
                FillBytes(buf.Array);
                return BitConverter.ToInt64(buf.Array, 0);
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="ULong"/>. Returns a value in the range [<seealso cref="ULong.MinValue"/>, <seealso cref="ULong.MaxValue"/>]
        /// </summary>
        public override ulong UInt64()
        {
            using (var buf = TempArray<byte>.Alloc(8))
            {
                FillBytes(buf.Array);
                return BitConverter.ToUInt64(buf.Array, 0);
            }
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Boolean"/>.
        /// </summary>
        public override bool Boolean()
        {
            return UInt8() < 128;
        }

        /// <summary>
        /// Fills the specified subset of the specified array with randomly generated <see cref="Byte"/>s.
        /// </summary>
        /// <param name="buf">The array in which the subset resides.</param>
        /// <param name="index">The index of the first byte in the subset to fill.</param>
        /// <param name="count">The number of bytes in the subset.</param>
        public override void FillBytes(byte[] buf, int index, int count)
        {
            lock (_rng)
            {
                _rng.GetBytes(buf, index, count);
            }
        }
    }
}
