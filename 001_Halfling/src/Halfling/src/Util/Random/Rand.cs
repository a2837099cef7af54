using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace Halfling.Random
{
    /// <summary>
    /// Pseudo-random number generator.
    /// </summary>
    public abstract partial class Rand : IRand
    {
        /// <summary>
        /// Generates an unsigned 64-bit integer; all other values are derived from it.
        /// </summary>
        public abstract ulong UInt64();

        /// <summary>
        /// Generates a signed byte.
        /// </summary>
        public virtual sbyte Int8()
        {
            return unchecked((sbyte)(UInt64() & Byte.MaxValue));
        }

        /// <summary>
        /// Generates a signed byte which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual sbyte Int8(sbyte low, sbyte high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == SByte.MinValue && high == SByte.MaxValue)
            {
                return Int8();
            }

            uint range = (uint)(high - low + 1);
            uint max = Byte.MaxValue / range;
            uint limit = max * range;

            byte val;
            do
            {
                val = UInt8();
            }
            while (val >= limit);

            return unchecked((sbyte)(val / max + low));
        }

        /// <summary>
        /// Generates a signed byte which falls within the specified range.
        /// </summary>
        public sbyte Int8(Range<sbyte> range)
        {
            return Int8(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an unsigned byte.
        /// </summary>
        public virtual byte UInt8()
        {
            return unchecked((byte)(UInt64() & Byte.MaxValue));
        }

        /// <summary>
        /// Generates an unsigned byte which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual byte UInt8(byte low, byte high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == Byte.MinValue && high == Byte.MaxValue)
            {
                return UInt8();
            }

            uint range = (uint)high - low + 1;
            uint max = Byte.MaxValue / range;
            uint limit = max * range;

            byte val;
            do
            {
                val = UInt8();
            }
            while (val >= limit);

            return (byte)(val / max + low);
        }

        /// <summary>
        /// Generates an unsigned byte which falls within the specified range.
        /// </summary>
        public byte UInt8(Range<byte> range)
        {
            return UInt8(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a signed 16-bit integer.
        /// </summary>
        public virtual short Int16()
        {
            return unchecked((short)(UInt64() & ushort.MaxValue));
        }
        /// <summary>
        /// Generates a signed 16-bit integer which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual short Int16(short low, short high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == short.MinValue && high == short.MaxValue)
            {
                return Int16();
            }

            uint range = (uint)(high - low + 1);
            uint max = ushort.MaxValue / range;
            uint limit = max * range;

            ushort val;
            do
            {
                val = UInt16();
            }
            while (val >= limit);

            return unchecked((short)(val / max + low));
        }

        /// <summary>
        /// Generates a signed 16-bit integer which falls within the specified range.
        /// </summary>
        public short Int16(Range<short> range)
        {
            return Int16(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an unsigned 16-bit integer.
        /// </summary>
        public virtual ushort UInt16()
        {
            return unchecked((ushort)(UInt64() & ushort.MaxValue));
        }

        /// <summary>
        /// Generates an unsigned 16-bit integer which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual ushort UInt16(ushort low, ushort high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == ushort.MinValue && high == ushort.MaxValue)
            {
                return UInt16();
            }

            uint range = (uint)high - low + 1;
            uint max = ushort.MaxValue / range;
            uint limit = max * range;

            ushort val;
            do
            {
                val = UInt16();
            }
            while (val >= limit);

            return (ushort)(val / max + low);
        }

        /// <summary>
        /// Generates an unsigned 16-bit integer which falls within the specified range.
        /// </summary>
        public ushort UInt16(Range<ushort> range)
        {
            return UInt16(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a signed 32-bit integer.
        /// </summary>
        public virtual int Int32()
        {
            return unchecked((int)(UInt64() & uint.MaxValue));
        }

        /// <summary>
        /// Generates a signed 32-bit integer which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual int Int32(int low, int high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == int.MinValue && high == int.MaxValue)
            {
                return Int32();
            }

            uint range = (uint)(high - low + 1);
            uint max = uint.MaxValue / range;
            uint limit = max * range;

            uint val;
            do
            {
                val = UInt32();
            }
            while (val >= limit);

            return unchecked((int)(val / max + low));
        }

        /// <summary>
        /// Generates a signed 32-bit integer which falls within the specified range.
        /// </summary>
        public int Int32(Range<int> range)
        {
            return Int32(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an unsigned 32-bit integer.
        /// </summary>
        public virtual uint UInt32()
        {
            return unchecked((uint)(UInt64() & uint.MaxValue));
        }

        /// <summary>
        /// Generates an unsigned 32-bit integer which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual uint UInt32(uint low, uint high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == uint.MinValue && high == uint.MaxValue)
            {
                return UInt32();
            }

            uint range = high - low + 1;
            uint max = uint.MaxValue / range;
            uint limit = max * range;

            uint val;
            do
            {
                val = UInt32();
            }
            while (val >= limit);

            return (val / max) + low;
        }

        /// <summary>
        /// Generates an unsigned 32-bit integer which falls within the specified range.
        /// </summary>
        public uint UInt32(Range<uint> range)
        {
            return UInt32(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a signed 64-bit integer.
        /// </summary>
        public virtual long Int64()
        {
            return unchecked((long)UInt64());
        }

        /// <summary>
        /// Generates a signed 64-bit integer which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual long Int64(long low, long high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == long.MinValue && high == long.MaxValue)
            {
                return Int64();
            }

            ulong range = (ulong)(high - low + 1);
            ulong max = ulong.MaxValue / range;
            ulong limit = max * range;

            ulong val;
            do
            {
                val = UInt64();
            }
            while (val >= limit);

            return (long)(val / max) + low;
        }

        /// <summary>
        /// Generates a signed 64-bit integer which falls within the specified range.
        /// </summary>
        public long Int64(Range<long> range)
        {
            return Int64(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an unsigned 64-bit integer which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        /// <exception cref="ArgumentOutOfRangeException">high is less than low.</exception>
        public virtual ulong UInt64(ulong low, ulong high)
        {
            if (high < low)
            {
                throw new ArgumentOutOfRangeException(
                    "high",
                    "The high parameter must be greater than or equal to the low parameter.");
            }

            if (low == ulong.MinValue && high == ulong.MaxValue)
            {
                return UInt64();
            }

            ulong range = high - low + 1;
            ulong max = ulong.MaxValue / range;
            ulong limit = max * range;

            ulong val;
            do
            {
                val = UInt64();
            }
            while (val >= limit);

            return (val / max) + low;
        }

        /// <summary>
        /// Generates an unsigned 64-bit integer which falls within the specified range.
        /// </summary>
        public ulong UInt64(Range<ulong> range)
        {
            return UInt64(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a single (32-bit) floating point value.
        /// </summary>
        public virtual float Single()
        {
            ulong r = (ulong)Int64();
            return (r >> 40) / 16777216f;
        }

        /// <summary>
        /// Generates a single (32-bit) floating point value which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        public virtual float Single(float low, float high)
        {
            high = Mathx.Max(low, high);
            return (Single() * (high - low)) + low;
        }

        /// <summary>
        /// Generates a single (32-bit) floating point value which falls within the specified range.
        /// </summary>
        public float Single(Range<float> range)
        {
            return Single(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a double (64-bit) floating point value.
        /// </summary>
        public virtual double Double()
        {
            ulong r = (ulong)Int64();
            return r / 18446744073709551616.0;
        }

        /// <summary>
        /// Generates a single (64-bit) floating point value which falls within the specified range.
        /// </summary>
        /// <param name="low">An inclusive lower bound on the generated value.</param>
        /// <param name="high">An inclusive upper bound on the generated value.</param>
        public virtual double Double(double low, double high)
        {
            high = Mathx.Max(low, high);
            return (Double() * (high - low)) + low;
        }

        /// <summary>
        /// Generates a single (64-bit) floating point value which falls within the specified range.
        /// </summary>
        public double Double(Range<double> range)
        {
            return Double(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a random boolean value.
        /// </summary>
        public virtual bool Boolean()
        {
            return Int64() < 0;
        }

        /// <summary>
        /// Generates a Direction.
        /// </summary>
        /// <remarks>
        /// This method has the same effect as calling Single(Direction.LowerBound, Direction.UpperBound - 1 ulp).
        /// </remarks>
        public Direction Direction()
        {
            return (Direction)Single(Geometry.Direction.LowerBound, Geometry.Direction.UpperBound - float.Epsilon);
        }

        /// <summary>
        /// Generates a Direction within the specified arc.
        /// </summary>
        public Direction Direction(Arc arc)
        {
            return arc.NearEdge + Single(0, (float)arc.Width);
        }

        /// <summary>
        /// Generates an angle (in radians).
        /// </summary>
        /// <remarks>
        /// This method has the same effect as calling Single(0, Angle.TwoPi).
        /// </remarks>
        public Angle Angle()
        {
            return (Angle)(Single() * Geometry.Angle.TwoPi);
        }

        /// <summary>
        /// Generates an angle (in radians) which falls within the specified range.
        /// </summary>
        public Angle Angle(Angle low, Angle high)
        {
            return (Angle)Single((float)low, (float)high);
        }

        /// <summary>
        /// Generates an angle (in radians) which falls within the specified range.
        /// </summary>
        public Angle Angle(Range<Angle> range)
        {
            return Angle(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a 2D point with coordinates covering the specified rect.
        /// </summary>
        public Vector2D PointInRect(Rect rect)
        {
            return new Vector2D(Single(rect.Left, rect.Right),
                                Single(rect.Top, rect.Bottom));
        }

        /// <summary>
        /// Generates a 2D point with coordinates covering the circle's perimeter and interior.
        /// </summary>
        public Vector2D PointInCircle(Circle circle)
        {
            float angle = Single(0, Geometry.Angle.TwoPi);
            float distance = Single() + Single();
            float radius = (distance > 1 ? 2 - distance : distance);

            return circle.Center + new Vector2D(radius * Mathx.Cos(angle),
                                                radius * Mathx.Sin(angle)) * circle.Radius;
        }

        /// <summary>
        /// Generates a 2D point inside the circle (the same as PointInCircle).
        /// </summary>
        public Vector2D PointInside(Circle circle)
        {
            return PointInCircle(circle);
        }

        /// <summary>
        /// Fills the specified byte array with random numbers.
        /// </summary>
        /// <remarks>
        /// This method works by calling FillBytes(buf, 0, buf.Length).
        /// </remarks>
        public void FillBytes(byte[] buf)
        {
            if (buf == null)
            {
                throw new ArgumentNullException("buf");
            }

            FillBytes(buf, 0, buf.Length);
        }

        /// <summary>
        /// Fills the specified byte array with random numbers.
        /// </summary>
        public virtual void FillBytes(byte[] buf, int index, int count)
        {
            if (buf == null)
            {
                throw new ArgumentNullException("buf");
            }

            for (int i = 0; i < count; i++)
            {
                buf[index + i] = UInt8();
            }
        }

        /// <summary>
        /// Performs a Fisher-Yates shuffle on the elements of the specified array.
        /// </summary>
        /// <remarks>
        /// As a result, this method places the elements in a random order.
        /// </remarks>
        public void RandomizeOrder<T>(T[] array)
        {
            RandomizeOrder<T>(array, 0, array.Length);
        }

        /// <summary>
        /// Performs a Fisher-Yates shuffle on a subset of elements in the specified array.
        /// </summary>
        /// <remarks>
        /// As a result, this method places the subset of elements in a random order.
        /// </remarks>
        public void RandomizeOrder<T>(T[] array, int index, int count)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            for (int i = index; i < index + count; i++)
            {
                int swapIndex = Int32(i, index + count - 1);

                // Swap elements.
                Util.Swap(ref array[i], ref array[swapIndex]);
            }
        }

        /// <summary>
        /// Performs a Fisher-Yates shuffle on the elements of the specified list.
        /// </summary>
        /// <remarks>
        /// This method is implemented by calling RandomizeOrder(list, 0, list.Count).
        /// </remarks>
        public void RandomizeOrder<T>(IList<T> list)
        {
            RandomizeOrder<T>(list, 0, list.Count);
        }

        /// <summary>
        /// Performs a Fisher-Yates shuffle on a subset of elements in the specified list.
        /// </summary>
        /// <remarks>
        /// As a result, this method places the subset of elements in a random order.
        /// </remarks>
        public void RandomizeOrder<T>(IList<T> list, int index, int count)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            for (int i = index; i < index + count; i++)
            {
                int swapIndex = Int32(i, index + count - 1);

                // 移动元素
                T element = list[i];
                list[i] = list[swapIndex];
                list[swapIndex] = element;
            }
        }

        /// <summary>
        /// Selects a random element from the specified array.
        /// </summary>
        public T SelectElement<T>(T[] array)
        {
            return SelectElement<T>(array, 0, array.Length);
        }

        /// <summary>
        /// Selects a random element from a subsequence of the specified array.
        /// </summary>
        public T SelectElement<T>(T[] array, int index, int count)
        {
            return array[Int32(index, index + count - 1)];
        }

        /// <summary>
        /// Selects a random element from the specified list.
        /// </summary>
        public T SelectElement<T>(IList<T> list)
        {
            return SelectElement<T>(list, 0, list.Count);
        }

        /// <summary>
        /// Selects a random element from a subsequence of the specified list i.e. IList<T>.
        /// </summary>
        public T SelectElement<T>(IList<T> list, int index, int count)
        {
            return list[Int32(index, index + count - 1)];
        }

        /// <summary>
        /// Generates a 2D vector with random components.
        /// </summary>
        public Vector2D Vector2D()
        {
            return new Vector2D(Single(),
                                Single());
        }

        /// <summary>
        /// Generates a 2D vector with components that fall into the specified range.
        /// </summary>
        public Vector2D Vector2D(Vector2D low, Vector2D high)
        {
            return new Vector2D(Single(low.X, high.X),
                                Single(low.Y, high.Y));
        }

        /// <summary>
        /// Generates a 2D vector with components that fall into the specified range.
        /// </summary>
        public Vector2D Vector2D(Range<Vector2D> range)
        {
            return Vector2D(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an integer vector with random components.
        /// </summary>
        public IntVector2D IntVector2D()
        {
            return new IntVector2D(Int32(),
                                   Int32());
        }

        /// <summary>
        /// Generates an integer vector with components that fall into the specified range.
        /// </summary>
        public IntVector2D IntVector2D(IntVector2D low, IntVector2D high)
        {
            return new IntVector2D(Int32(low.X, high.X),
                                   Int32(low.Y, high.Y));
        }

        /// <summary>
        /// Generates an integer vector with components that fall into the specified range.
        /// </summary>
        public IntVector2D IntVector2D(Range<IntVector2D> range)
        {
            return IntVector2D(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a 3D vector with random components.
        /// </summary>
        public Vector3D Vector3D()
        {
            return new Vector3D(Single(),
                                Single(),
                                Single());
        }

        /// <summary>
        /// Generates a 3D vector with components that fall into the specified range.
        /// </summary>
        public Vector3D Vector3D(Vector3D low, Vector3D high)
        {
            return new Vector3D(Single(low.X, high.X),
                                Single(low.Y, high.Y),
                                Single(low.Z, high.Z));
        }

        /// <summary>
        /// Generates a 3D vector with components that fall into the specified range.
        /// </summary>
        public Vector3D Vector3D(Range<Vector3D> range)
        {
            return Vector3D(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an integer vector with random components.
        /// </summary>
        public IntVector3D IntVector3D()
        {
            return new IntVector3D(Int32(),
                                   Int32(),
                                   Int32());
        }

        /// <summary>
        /// Generates an integer vector with components that fall into the specified range.
        /// </summary>
        public IntVector3D IntVector3D(IntVector3D low, IntVector3D high)
        {
            return new IntVector3D(Int32(low.X, high.X),
                                   Int32(low.Y, high.Y),
                                   Int32(low.Z, high.Z));
        }

        /// <summary>
        /// Generates an integer vector with components that fall into the specified range.
        /// </summary>
        public IntVector3D IntVector3D(Range<IntVector3D> range)
        {
            return IntVector3D(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a 4D vector with random components.
        /// </summary>
        public Vector4D Vector4D()
        {
            return new Vector4D(Single(),
                                Single(),
                                Single(),
                                Single());
        }

        /// <summary>
        /// Generates a 4D vector with components that fall into the specified range.
        /// </summary>
        public Vector4D Vector4D(Vector4D low, Vector4D high)
        {
            return new Vector4D(Single(low.X, high.X),
                                Single(low.Y, high.Y),
                                Single(low.Z, high.Z),
                                Single(low.W, high.W));
        }

        /// <summary>
        /// Generates a 4D vector with components that fall into the specified range.
        /// </summary>
        public Vector4D Vector4D(Range<Vector4D> range)
        {
            return Vector4D(range.Min, range.Max);
        }

        /// <summary>
        /// Generates an integer vector with random components.
        /// </summary>
        public IntVector4D IntVector4D()
        {
            return new IntVector4D(Int32(),
                                   Int32(),
                                   Int32(),
                                   Int32());
        }

        /// <summary>
        /// Generates an integer vector with components that fall into the specified range.
        /// </summary>
        public IntVector4D IntVector4D(IntVector4D low, IntVector4D high)
        {
            return new IntVector4D(Int32(low.X, high.X),
                                   Int32(low.Y, high.Y),
                                   Int32(low.Z, high.Z),
                                   Int32(low.W, high.W));
        }

        /// <summary>
        /// Generates an integer vector with components that fall into the specified range.
        /// </summary>
        public IntVector4D IntVector4D(Range<IntVector4D> range)
        {
            return IntVector4D(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a color with random level and opacity.
        /// </summary>
        public Color Color()
        {
            return new Color(Single(),
                             Single(),
                             Single(),
                             Single());
        }

        /// <summary>
        /// Generates a color with random level.
        /// </summary>
        /// <remarks>
        /// The color's opacity is equal to alpha.
        /// </remarks>
        public Color Color(float alpha)
        {
            return new Color(Single(),
                             Single(),
                             Single(),
                             alpha);
        }

        /// <summary>
        /// Generates a color with level and opacity that fall into the specified range.
        /// </summary>
        /// <remarks>
        /// This method is a convenience overload.
        /// </remarks>
        public Color Color(Color low, Color high)
        {
            return new Color(Single(low.R, high.R),
                             Single(low.G, high.G),
                             Single(low.B, high.B),
                             Single(low.A, high.A));
        }

        /// <summary>
        /// Generates a color with level and opacity that fall into the specified range.
        /// </summary>
        /// <remarks>
        /// This method is a convenience overload.
        /// </remarks>
        public Color Color(Range<Color> range)
        {
            return Color(range.Min, range.Max);
        }

        /// <summary>
        /// Generates a Time value.
        /// </summary>
        /// <remarks>
        /// This method has the same effect as calling Double().
        /// </remarks>
        public Time Time()
        {
            return (Time)Double();
        }

        /// <summary>
        /// Generates a Time value which falls within the specified range.
        /// </summary>
        /// <remarks>
        /// This method has the same effect as calling Double(low, high).
        /// </remarks>
        public Time Time(Time low, Time high)
        {
            return (Time)Double((double)low, (double)high);
        }

        /// <summary>
        /// Generates a Time value which falls within the specified range.
        /// </summary>
        /// <remarks>
        /// This method has the same effect as calling Double(range.Min, range.Max).
        /// </remarks>
        public Time Time(Range<Time> range)
        {
            return Time(range.Min, range.Max);
        }
    }
}
