using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Halfling.Random
{
    /// <summary>
    /// Defines the interface for all random number generators.
    /// </summary>
    public abstract class Rand
    {
        /// <summary>
        /// Gets a randomly generated <see cref="Sbyte"/>. Returns a value in the range [<seealso cref="Sbyte.MinValue"/>, <seealso cref="Sbyte.MaxValue"/>]
        /// </summary>
        public virtual sbyte Int8()
        {
            return (sbyte)(UInt64() & 0xFFUL);
        }

        #region Int8 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Sbyte"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range.</param>
        public virtual sbyte Int8(sbyte low, sbyte high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == sbyte.MinValue && high == sbyte.MaxValue)
                return Int8();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            uint range = (uint)((high - low) + 1);

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            uint slots = 255U / range;
            uint correct = slots * range;

            byte result;
            do
            {
                result = UInt8();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (sbyte)((result / slots) + low);
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Sbyte"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public sbyte Int8(Range<sbyte> range)
        {
            return Int8(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Byte"/>. Returns a value in the range [<seealso cref="Byte.MinValue"/>, <seealso cref="Byte.MaxValue"/>]
        /// </summary>
        public virtual byte UInt8()
        {
            return (byte)(UInt64() & 0xFFUL);
        }

        #region UInt8 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Byte"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual byte UInt8(byte low, byte high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == byte.MinValue && high == byte.MaxValue)
                return UInt8();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            uint range = (uint)high - (uint)low + 1;

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            uint slots = 255U / range;
            uint correct = slots * range;

            byte result;
            do
            {
                result = UInt8();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (byte)((result / slots) + low);
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Byte"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public byte UInt8(Range<byte> range)
        {
            return UInt8(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Short"/>. Returns a value in the range [<seealso cref="Short.MinValue"/>, <seealso cref="Short.MaxValue"/>]
        /// </summary>
        public virtual short Int16()
        {
            return (short)(UInt64() & 0xFFFFUL);
        }

        #region Int16 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Short"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual short Int16(short low, short high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == short.MinValue && high == short.MaxValue)
                return Int16();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            uint range = (uint)((high - low) + 1);

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            uint slots = 65535U / range;
            uint correct = slots * range;

            ushort result;
            do
            {
                result = UInt16();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (short)((result / slots) + low);
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Short"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public short Int16(Range<short> range)
        {
            return Int16(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="UShort"/>. Returns a value in the range [<seealso cref="UShort.MinValue"/>, <seealso cref="UShort.MaxValue"/>]
        /// </summary>
        public virtual ushort UInt16()
        {
            return (ushort)(UInt64() & 0xFFFFUL);
        }

        #region UInt16 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="UShort"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual ushort UInt16(ushort low, ushort high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == ushort.MinValue && high == ushort.MaxValue)
                return UInt16();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            uint range = (uint)high - (uint)low + 1;

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            uint slots = 65535U / range;
            uint correct = slots * range;

            ushort result;
            do
            {
                result = UInt16();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (ushort)((result / slots) + low);
        }

        /// <summary>
        /// Gets a randomly generated <see cref="UShort"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public ushort UInt16(Range<ushort> range)
        {
            return UInt16(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Int"/>. Returns a value in the range [<seealso cref="Int.MinValue"/>, <seealso cref="Int.MaxValue"/>]
        /// </summary>
        public virtual int Int32()
        {
            return (int)(UInt64() & 0xFFFFFFFFUL);
        }

        #region Int32 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Int"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual int Int32(int low, int high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == int.MinValue && high == int.MaxValue)
                return Int32();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            uint range = (uint)((high - low) + 1);

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            uint slots = uint.MaxValue / range;
            uint correct = slots * range;

            uint result;
            do
            {
                result = UInt32();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (int)((result / slots) + low);
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Int"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public int Int32(Range<int> range)
        {
            return Int32(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="UInt"/>. Returns a value in the range [<seealso cref="UInt.MinValue"/>, <seealso cref="UInt.MaxValue"/>]
        /// </summary>
        public virtual uint UInt32()
        {
            return (uint)(UInt64() & 0xFFFFFFFFUL);
        }

        #region UInt32 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="UInt"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual uint UInt32(uint low, uint high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == uint.MinValue && high == uint.MaxValue)
                return UInt32();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            uint range = high - low + 1;

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            uint slots = uint.MaxValue / range;
            uint correct = slots * range;

            uint result;
            do
            {
                result = UInt32();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (result / slots) + low;
        }

        /// <summary>
        /// Gets a randomly generated <see cref="UInt"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public uint UInt32(Range<uint> range)
        {
            return UInt32(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Long"/>. Returns a value in the range [<seealso cref="Long.MinValue"/>, <seealso cref="Long.MaxValue"/>]
        /// </summary>
        public virtual long Int64()
        {
            return (long)UInt64();
        }

        #region Int64 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Long"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual long Int64(long low, long high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == long.MinValue && high == long.MaxValue)
                return Int64();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            ulong range = (ulong)((high - low) + 1);

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            ulong slots = ulong.MaxValue / range;
            ulong correct = slots * range;

            ulong result;
            do
            {
                result = UInt64();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (long)(result / slots) + low;
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Long"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public long Int64(Range<long> range)
        {
            return Int64(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="ULong"/>. Returns a value in the range [<seealso cref="ULong.MinValue"/>, <seealso cref="ULong.MaxValue"/>]
        /// </summary>
        public abstract ulong UInt64();

        #region UInt64 (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="ULong"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range. This value is equal to <paramref name="low"/> plus the size of the requested range minus one.</param>
        public virtual ulong UInt64(ulong low, ulong high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");

            // If the range is everything, then no range transformation is necessary.
            if (low == ulong.MinValue && high == ulong.MaxValue)
                return UInt64();

            // If you want to produce numbers in a specified range, the most obvious 
            // technique is to use the remainder operator. 

            // Because the process of random restriction should not affect the probability 
            // distribution, we always map the output of rand(n) into the numbers in the 
            // range 0...n-1 Naively, you might think that it's ok to compute only 
            // rand(m) and add on the lower bound to produce the proper range.

            // However, if the number of cases in the restricted subset is not a divisor 
            // of the total number of possibilities with the original unrestricted random 
            // number generator ... then it is not possible to produce an even 
            // distribution of values and still return a uniformly random value. 

            // For example, if you wanted a random number in the range 
            // [10, 17] from a random number source which produced the range 
            // [1, 65536] uniformly, there would be no way to assure an even distribution 
            // of numbers. 

            // In general, the naive solution in which the following transform is applied is incorrect.

            // random() % (upper - lower + 1) + lower

            // To correctly produce a uniformly random number in an arbitrary range, the 
            // number drawn from the underlying distribution should be mapped into the 
            // range evenly; the few extra cases beyond must be redistributed or discarded. 

            // To do this, we first rescale the number to produce the number of possible values 
            // from the original range:
            ulong range = high - low + 1;

            // Then, we determine the maximum number such that we may use the mod operator and 
            // include each value the same number of times. This way, we only use numbers from 
            // the underlying generator which can be evenly redistributed into the restricted range.
            ulong slots = ulong.MaxValue / range;
            ulong correct = slots * range;

            ulong result;
            do
            {
                result = UInt64();
                // If the number is more than the largest number which can be used while 
                // keeping an even distribution, we ignore it and draw another. It would be 
                // tempting to return result % range + lower here, but then the 
                // distribution would no longer be uniform.
            }
            while (result >= correct);

            // Since we have scaled result to an allowable range, we just need to 
            // add the lower bound to produce the correct range.
            return (result / slots) + low;
        }

        /// <summary>
        /// Gets a randomly generated <see cref="ULong"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public ulong UInt64(Range<ulong> range)
        {
            return UInt64(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Single"/>. Returns a value in the range [0, 1].
        /// </summary>
        public virtual float Single()
        {
            ulong value = (ulong)Int64();
            return (value >> 40) / 16777216f;
        }

        #region Single (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Single"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range.</param>
        public virtual float Single(float low, float high)
        {
            high = Mathx.Max(low, high);
            return (Single() * (high - low)) + low;
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Single"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public float Single(Range<float> range)
        {
            return Single(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Double"/>. Returns a value in the range [0, 1].
        /// </summary>
        public virtual double Double()
        {
            ulong value = (ulong)Int64();
            return value / 1.8446744073709552E+19;
        }

        #region Double (overloads)

        /// <summary>
        /// Gets a randomly generated <see cref="Double"/>.
        /// </summary>
        /// <param name="low">The inclusive lower bound of the returned range.</param>
        /// <param name="high">The inclusive upper bound of the returned range.</param>
        public virtual double Double(double low, double high)
        {
            high = Mathx.Max(low, high);
            return (Double() * (high - low)) + low;
        }

        /// <summary>
        /// Gets a randomly generated <see cref="Double"/>.
        /// </summary>
        /// <param name="range">The <see cref="Range&lt;T>(Min,Max)"/> to use when generating a random value.</param>
        public double Double(Range<double> range)
        {
            return Double(range.Min, range.Max);
        }

        #endregion

        /// <summary>
        /// Gets a randomly generated <see cref="Boolean"/>.
        /// </summary>
        public virtual bool Boolean()
        {
            return Int64() < 0L;
        }

        #region Direction

        /// <summary>
        /// Gets a uniform random direction in [0, 2 &pi;).
        /// </summary>
        public Direction Direction()
        {
            return (Direction)Single(Geometry.Direction.LowerBound, Halfling.Geometry.Direction.UpperBound - float.Epsilon);
        }

        public Direction Direction(Arc arc)
        {
            return arc.NearEdge + Single(0f, (float)arc.Width);
        }

        #endregion

        #region Angle (overloads)

        /// <summary>
        /// Gets a uniform random angle in [0, 2 &pi;).
        /// </summary>
        public Angle Angle()
        {
            // Then multiply with the range of acceptable values.
            return (Angle)(Single() * (float)(Math.PI * 2));
        }

        public Angle Angle(Angle low, Angle high)
        {
            // Then simply scale it to the proper range.
            return Single(low, high);
        }

        public Angle Angle(Range<Angle> range)
        {
            return Angle(range.Min, range.Max);
        }

        #endregion

        #region PointInside (overloads)

        public Vector2D PointInside(Rect rect)
        {
            return new Vector2D
            (
                Single(rect.Left, rect.Right),
                Single(rect.Top, rect.Bottom)
            );
        }

        public Vector2D PointInside(RotRect rotRect)
        {
            return PointInside(rotRect.Rect)
                   .RotateAround(rotRect.Corner1, (float)rotRect.Rotation);
        }

        public Vector2D PointInside(Circle circle)
        {
            // We need 2 uniform random values.
            float randA = Single(0f, (float)(Math.PI * 2));
            float randB = Single() + Single();

            float r = randB > 1f ? (2 - randB) : randB;

            return circle.Center + ((new Vector2D(r * Mathx.Cos(randA), r * Mathx.Sin(randA))) * circle.Radius);
        }

        #endregion

        /// <summary>
        /// Fills the specified array with randomly generated <see cref="Byte"/>s.
        /// </summary>
        /// <param name="buf">The array to fill with random bytes.</param>
        public void FillBytes(byte[] buf)
        {
            if (buf == null)
                throw new ArgumentNullException("buf");
            FillBytes(buf, 0, buf.Length);
        }

        /// <summary>
        /// Fills the specified subset of the specified array with randomly generated <see cref="Byte"/>s.
        /// </summary>
        /// <param name="buf">The array in which the subset resides.</param>
        /// <param name="index">The index of the first byte in the subset to fill.</param>
        /// <param name="count">The number of bytes in the subset.</param>
        public virtual void FillBytes(byte[] buf, int index, int count)
        {
            if (buf == null)
                throw new ArgumentNullException("buf");

            for (int i = 0; i < count; i++)
            {
                buf[index + i] = UInt8();
            }
        }

        #region RandomizeOrder (overloads)

        /// <summary>
        /// Randomizes the order of the elements in the specified array.
        /// </summary>
        /// <typeparam name="T">The type of element in the array.</typeparam>
        /// <param name="array">The array to randomize.</param>
        public void RandomizeOrder<T>(T[] array)
        {
            RandomizeOrder(array, 0, array.Length);
        }

        /// <summary>
        /// Randomizes the order of the elements in the specified subset of the specified array.
        /// </summary>
        /// <typeparam name="T">The type of element in the array.</typeparam>
        /// <param name="array">The array in which the subset resides.</param>
        /// <param name="index">The index of the first element in the subset to randomize.</param>
        /// <param name="count">The number of elements in the subset.</param>
        /// <remarks>Uses the Fisher-Yates shuffle, which is known to be statistically sound.</remarks>
        public void RandomizeOrder<T>(T[] array, int index, int count)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = index; i < index + count; i++)
            {
                int randomIndex = Int32(i, index + count - 1);
                Util.Swap(ref array[i], ref array[randomIndex]);
            }
        }

        /// <summary>
        /// Randomizes the order of the elements in the specified list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list.</typeparam>
        /// <param name="list">The list to randomize.</param>
        public void RandomizeOrder<T>(IList<T> list)
        {
            RandomizeOrder(list, 0, list.Count);
        }

        /// <summary>
        /// Randomizes the order of the elements in the specified subset of the specified list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list.</typeparam>
        /// <param name="list">The list in which the subset resides.</param>
        /// <param name="index">The index of the first element in the subset to randomize.</param>
        /// <param name="count">The number of elements in the subset.</param>
        /// <remarks>Uses the Fisher-Yates shuffle, which is known to be statistically sound.</remarks>
        public void RandomizeOrder<T>(IList<T> list, int index, int count)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            for (int i = index; i < index + count; i++)
            {
                int randomIndex = Int32(i, index + count - 1);
                T tmp = list[i];
                list[i] = list[randomIndex];
                list[randomIndex] = tmp;
            }
        }

        #endregion

        #region SelectElement (overloads)

        /// <summary>
        /// Selects a random element from the specified array.
        /// </summary>
        /// <typeparam name="T">The type of element in the array.</typeparam>
        /// <param name="array">The array from which to select a random element.</param>
        /// <returns>A randomly selected element from the specified array.</returns>
        public T SelectElement<T>(T[] array)
        {
            return SelectElement(array, 0, array.Length);
        }

        /// <summary>
        /// Selects a random element from the specified subset of the specified array.
        /// </summary>
        /// <typeparam name="T">The type of element in the array.</typeparam>
        /// <param name="array">The array in which the subset resides.</param>
        /// <param name="index">The index of the first element in the subset to select a random element from.</param>
        /// <param name="count">The number of elements in the subset.</param>
        /// <returns>A randomly selected element from the specified subset.</returns>
        public T SelectElement<T>(T[] array, int index, int count)
        {
            return array[Int32(index, index + count - 1)];
        }

        /// <summary>
        /// Selects a random element from the specified list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list.</typeparam>
        /// <param name="list">The list from which to select a random element.</param>
        /// <returns>A randomly selected element from the specified list.</returns>
        public T SelectElement<T>(IList<T> list)
        {
            return SelectElement(list, 0, list.Count);
        }

        /// <summary>
        /// Selects a random element from the specified subset of the specified list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list.</typeparam>
        /// <param name="list">The list in which the subset resides.</param>
        /// <param name="index">The index of the first element in the subset to select a random element from.</param>
        /// <param name="count">The number of elements in the subset.</param>
        /// <returns>A randomly selected element from the specified subset.</returns>
        public T SelectElement<T>(IList<T> list, int index, int count)
        {
            return list[Int32(index, index + count - 1)];
        }

        #endregion

        #region RemoveElement (overloads)

        /// <summary>
        /// Randomly selects an element from the specified list and removes it from the list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list.</typeparam>
        /// <param name="list">The list from which to remove a random element.</param>
        /// <returns>The element that was removed.</returns>
        public T RemoveElement<T>(IList<T> list)
        {
            return RemoveElement(list, 0, list.Count);
        }

        /// <summary>
        /// Randomly selects an element from the specified subset of the specified list and removes it from the specified list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list.</typeparam>
        /// <param name="list">The list from which to remove a random element.</param>
        /// <param name="index">The index of the first element in the subset to select a random element from.</param>
        /// <param name="count">The number of elements in the subset.</param>
        /// <returns>The element that was removed.</returns>
        public T RemoveElement<T>(IList<T> list, int index, int count)
        {
            int removeIndex = Int32(index, index + count - 1);
            T element = list[removeIndex];
            list.RemoveAt(removeIndex);
            return element;
        }

        #endregion

        #region Vector2D (overloads)

        /// <summary>
        /// Gets a component-uniform random vector in [(0, 0), (1, 1)].
        /// </summary>
        public Vector2D Vector2D()
        {
            return new Vector2D(Single(), Single());
        }

        /// <summary>
        /// Gets a component-uniform random vector in the range [<paramref name="low"/>, <paramref name="high"/>].
        /// </summary>
        /// <param name="low">The minimum X and Y values for the returned vector.</param>
        /// <param name="high">The maximum X and Y values for the returned vector.</param>
        public Vector2D Vector2D(Vector2D low, Vector2D high)
        {
            return new Vector2D(Single(low.X, high.X), Single(low.Y, high.Y));
        }

        public Vector2D Vector2D(Range<Vector2D> range)
        {
            return Vector2D(range.Min, range.Max);
        }

        #endregion

        #region IntVector2D (overloads)

        /// <summary>
        /// Gets a component-uniform random vector with components in the full <see cref="Int"/> range.
        /// </summary>
        public IntVector2D IntVector2D()
        {
            return new IntVector2D(Int32(), Int32());
        }

        /// <summary>
        /// Gets a component-uniform random vector in the range [<paramref name="low"/>, <paramref name="high"/>].
        /// </summary>
        /// <param name="low">The minimum X and Y values for the returned vector.</param>
        /// <param name="high">The maximum X and Y values for the returned vector.</param>
        public IntVector2D IntVector2D(IntVector2D low, IntVector2D high)
        {
            return new IntVector2D(Int32(low.X, high.X), Int32(low.Y, high.Y));
        }

        public IntVector2D IntVector2D(Range<IntVector2D> range)
        {
            return IntVector2D(range.Min, range.Max);
        }

        #endregion

        #region Vector3D (overloads)

        /// <summary>
        /// Gets a component-uniform random vector in [(0, 0, 0), (1, 1, 1)].
        /// </summary>
        public Vector3D Vector3D()
        {
            return new Vector3D(Single(), Single(), Single());
        }

        /// <summary>
        /// Gets a component-uniform random vector in the range [<paramref name="low"/>, <paramref name="high"/>].
        /// </summary>
        /// <param name="low">The minimum X, Y and Z values for the returned vector.</param>
        /// <param name="high">The maximum X, Y and Z values for the returned vector.</param>
        public Vector3D Vector3D(Vector3D low, Vector3D high)
        {
            return new Vector3D(Single(low.X, high.X), Single(low.Y, high.Y), Single(low.Z, high.Z));
        }

        public Vector3D Vector3D(Range<Vector3D> range)
        {
            return Vector3D(range.Min, range.Max);
        }

        #endregion

        #region IntVector3D (overloads)

        /// <summary>
        /// Gets a component-uniform random vector with components in the full <see cref="Int"/> range.
        /// </summary>
        public IntVector3D IntVector3D()
        {
            return new IntVector3D(Int32(), Int32(), Int32());
        }

        /// <summary>
        /// Gets a component-uniform random vector in the range [<paramref name="low"/>, <paramref name="high"/>].
        /// </summary>
        /// <param name="low">The minimum X, Y and Z values for the returned vector.</param>
        /// <param name="high">The maximum X, Y and Z values for the returned vector.</param>
        public IntVector3D IntVector3D(IntVector3D low, IntVector3D high)
        {
            return new IntVector3D(Int32(low.X, high.X), Int32(low.Y, high.Y), Int32(low.Z, high.Z));
        }

        public IntVector3D IntVector3D(Range<IntVector3D> range)
        {
            return IntVector3D(range.Min, range.Max);
        }

        #endregion

        #region Vector4D (overloads)

        /// <summary>
        /// Gets a component-uniform random vector in [(0, 0, 0, 0), (1, 1, 1, 1)].
        /// </summary>
        public Vector4D Vector4D()
        {
            return new Vector4D(Single(), Single(), Single(), Single());
        }

        /// <summary>
        /// Gets a component-uniform random vector in the range [<paramref name="low"/>, <paramref name="high"/>].
        /// </summary>
        /// <param name="low">The minimum X, Y, Z and W values for the returned vector.</param>
        /// <param name="high">The maximum X, Y, Z and W values for the returned vector.</param>
        public Vector4D Vector4D(Vector4D low, Vector4D high)
        {
            return new Vector4D(Single(low.X, high.X), Single(low.Y, high.Y), Single(low.Z, high.Z),
                                Single(low.W, high.W));
        }

        public Vector4D Vector4D(Range<Vector4D> range)
        {
            return Vector4D(range.Min, range.Max);
        }

        #endregion

        #region IntVector4D (overloads)

        /// <summary>
        /// Gets a component-uniform random vector with components in the full <see cref="Int"/> range.
        /// </summary>
        public IntVector4D IntVector4D()
        {
            return new IntVector4D(Int32(), Int32(), Int32(), Int32());
        }

        /// <summary>
        /// Gets a component-uniform random vector in the range [<paramref name="low"/>, <paramref name="high"/>].
        /// </summary>
        /// <param name="low">The minimum X, Y, Z and W values for the returned vector.</param>
        /// <param name="high">The maximum X, Y, Z and W values for the returned vector.</param>
        public IntVector4D IntVector4D(IntVector4D low, IntVector4D high)
        {
            return new IntVector4D(Int32(low.X, high.X), Int32(low.Y, high.Y), Int32(low.Z, high.Z),
                                   Int32(low.W, high.W));
        }

        public IntVector4D IntVector4D(Range<IntVector4D> range)
        {
            return IntVector4D(range.Min, range.Max);
        }

        #endregion

        #region Color (overloads)

        /// <summary>
        /// Gets a component-uniform random color in the range [Black, White], including a random alpha component.
        /// </summary>
        public Color Color()
        {
            return new Color(Single(), Single(), Single(), Single());
        }

        /// <summary>
        /// Gets a color with completely random RGB components but a fixed alpha value.
        /// </summary>
        public Color Color(float alpha)
        {
            return new Color(Single(), Single(), Single(), alpha);
        }

        public Color Color(Color low, Color high)
        {
            return new Color(Single(low.R, high.R), Single(low.G, high.G), Single(low.B, high.B), Single(low.A, high.A));
        }

        public Color Color(Range<Color> range)
        {
            return Color(range.Min, range.Max);
        }

        #endregion

        #region Time (overloads)

        /// <summary>
        /// Gets a uniform random time in [0, 1] sec.
        /// </summary>
        public Time Time()
        {
            return Double();
        }

        public Time Time(Time low, Time high)
        {
            return Double(low, high);
        }

        public Time Time(Range<Time> range)
        {
            return Time(range.Min, range.Max);
        }

        #endregion
    }
}
