using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using Halfling.Math;

namespace Halfling.Random
{
	/// <summary>
	/// Represents an object which is able to generate random numbers.
	/// </summary>
	public abstract partial class Rand
	{
		#region Primitive Types
		#region sbyte

		/// <summary>
		/// Generates a random sbyte between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual sbyte Int8()
		{
			// By default, generate it from 64-bits
			return (sbyte)(this.UInt64() & 0xFF);
		}
		/// <summary>
		/// Generates a random sbyte within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual sbyte Int8(sbyte low, sbyte high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == sbyte.MinValue && high == sbyte.MaxValue)
			{
				return this.Int8();
			}
			// Credit to http://stackoverflow.com/a/29122535
			// Generates the number as a uint instead, and then
			// adds low to it if needed.
			uint range = (uint)(high - low + 1);
			uint bitCap = 255 / range;
			uint threshold = bitCap * range;
			byte value;
			do
			{
				value = this.UInt8();
			} while (value >= threshold);
			return (sbyte)(value / bitCap + low);
		}
		/// <summary>
		/// Generates a random sbyte within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public sbyte Int8(Range<sbyte> range)
		{
			return this.Int8(range.Min, range.Max);
		}

		#endregion
		#region byte

		/// <summary>
		/// Generates a random byte between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual byte UInt8()
		{
			// By default, generate it from 64-bits
			return (byte)(this.UInt64() & 0xFF);
		}
		/// <summary>
		/// Generates a random byte within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual byte UInt8(byte low, byte high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == byte.MinValue && high == byte.MaxValue)
			{
				return this.UInt8();
			}

			// Credit to http://stackoverflow.com/a/29122535
			// Generates the number as a uint instead, and then
			// adds low to it if needed.
			uint range = (uint)high - (uint)low + 1;
			uint bitCap = 255 / range;
			uint threshold = bitCap * range;
			byte value;
			do
			{
				value = this.UInt8();
			} while (value >= threshold);
			return (byte)(value / bitCap + low);
		}
		/// <summary>
		/// Generates a random byte within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public byte UInt8(Range<byte> range)
		{
			return this.UInt8(range.Min, range.Max);
		}

		#endregion
		#region short

		/// <summary>
		/// Generates a random short between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual short Int16()
		{
			// By default, generate it from 64-bits
			return (short)(this.UInt64() & 0xFFFF);
		}
		/// <summary>
		/// Generates a random short within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual short Int16(short low, short high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == short.MinValue && high == short.MaxValue)
			{
				return this.Int16();
			}
			// Credit to http://stackoverflow.com/a/29122535
			// Generates the number as a ushort instead, and then
			// adds low to it if needed.
			uint range = (uint)(high - low + 1);
			uint bitCap = 65535 / range;
			uint threshold = bitCap * range;
			ushort value;
			do
			{
				value = this.UInt16();
			} while (value >= threshold);
			return (short)(value / bitCap + low);
		}
		/// <summary>
		/// Generates a random short within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public short Int16(Range<short> range)
		{
			return this.Int16(range.Min, range.Max);
		}

		#endregion
		#region ushort

		/// <summary>
		/// Generates a random ushort between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual ushort UInt16()
		{
			// By default, generate it from 64-bits
			return (ushort)(this.UInt64() & 0xFFFF);
		}
		/// <summary>
		/// Generates a random ushort within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual ushort UInt16(ushort low, ushort high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == ushort.MinValue && high == ushort.MaxValue)
			{
				return this.UInt16();
			}

			// Credit to http://stackoverflow.com/a/29122535
			// Generates the number as a ushort instead, and then
			// adds low to it if needed.
			uint range = (uint)high - (uint)low + 1;
			uint bitCap = 65535 / range;
			uint threshold = bitCap * range;
			ushort value;
			do
			{
				value = this.UInt16();
			} while (value >= threshold);
			return (ushort)(value / bitCap + low);
		}
		/// <summary>
		/// Generates a random ushort within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public ushort UInt16(Range<ushort> range)
		{
			return this.UInt16(range.Min, range.Max);
		}

		#endregion
		#region int

		/// <summary>
		/// Generates a random int between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual int Int32()
		{
			// By default, generate it from 64-bits
			return (int)(this.UInt64() & 0xFFFFFFFF);
		}
		/// <summary>
		/// Generates a random int within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual int Int32(int low, int high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == int.MinValue && high == int.MaxValue)
			{
				return this.Int32();
			}
			// Credit to http://stackoverflow.com/a/29122535
			// Generates the number as a uint instead, and then
			// adds low to it if needed.
			uint range = (uint)(high - low + 1);
			uint bitCap = uint.MaxValue / range;
			uint threshold = bitCap * range;
			uint value;
			do
			{
				value = this.UInt32();
			} while (value >= threshold);
			return (int)(value / bitCap + low);
		}
		/// <summary>
		/// Generates a random int within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public int Int32(Range<int> range)
		{
			return this.Int32(range.Min, range.Max);
		}

		#endregion
		#region uint

		/// <summary>
		/// Generates a random uint between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual uint UInt32()
		{
			// By default, generate it from 64-bits
			return (uint)(this.UInt64() & 0xFFFFFFFF);
		}
		/// <summary>
		/// Generates a random uint within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual uint UInt32(uint low, uint high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}

			if (low == uint.MinValue && high == uint.MaxValue)
			{
				return this.UInt32();
			}

			// Credit to http://stackoverflow.com/a/29122535
			// Generates the number as a uint instead, and then
			// adds low to it if needed.
			uint range = high - low + 1;
			uint bitCap = uint.MaxValue / range;
			uint threshold = bitCap * range;
			uint value;
			do
			{
				value = this.UInt32();
			} while (value >= threshold);
			return value / bitCap + low;
		}
		/// <summary>
		/// Generates a random uint within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public uint UInt32(Range<uint> range)
		{
			return this.UInt32(range.Min, range.Max);
		}

		#endregion
		#region long

		/// <summary>
		/// Generates a random long between the minimum and maximum values of the type.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual long Int64()
		{
			// Unchecked conversion from ulong to long is fine; this makes
			// it easier to implement
			return (long)this.UInt64();
		}
		/// <summary>
		/// Generates a random long within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual long Int64(long low, long high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == long.MinValue && high == long.MaxValue)
			{
				return this.Int64();
			}
			// Credit to http://stackoverflow.com/a/29122535
			// It doesn't really matter that the numbers are converted to ulong and
			// then back again; the result is completely guaranteed to be in bounds
			// because of the checking before.
			ulong range = (ulong)(high - low + 1);
			ulong bitCap = ulong.MaxValue / range;
			ulong threshold = bitCap * range;
			ulong value;
			do
			{
				value = this.UInt64();
			} while (value >= threshold);
			return (long)(value / bitCap) + low;
		}
		/// <summary>
		/// Generates a random long within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public long Int64(Range<long> range)
		{
			return this.Int64(range.Min, range.Max);
		}

		#endregion
		#region ulong

		/// <summary>
		/// Generates a random ulong within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual ulong UInt64(ulong low, ulong high)
		{
			if (high < low)
			{
				throw new ArgumentOutOfRangeException("high", "The high parameter must be greater than or equal to the low parameter.");
			}
			if (low == ulong.MinValue && high == ulong.MaxValue)
			{
				return this.UInt64();
			}

			// Credit to http://stackoverflow.com/a/29122535
			ulong range = high - low + 1;
			ulong bitCap = ulong.MaxValue / range;
			ulong threshold = bitCap * range;
			ulong value;
			do
			{
				value = this.UInt64();
			} while (value >= threshold);
			return value / bitCap + low;
		}
		/// <summary>
		/// Generates a random ulong within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public ulong UInt64(Range<ulong> range)
		{
			return this.UInt64(range.Min, range.Max);
		}

		#endregion
		#region float

		/// <summary>
		/// Generates a random float which is in [0, 1).
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual float Single()
		{
			ulong rand = (ulong)this.Int64();

			// Credit to http://stackoverflow.com/a/29122535
			return (rand >> 40) / 16777216f;
		}
		/// <summary>
		/// Generates a random float within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual float Single(float low, float high)
		{
			// Get the range
			high = Mathx.Max(low, high);

			// Return
			return this.Single() * (high - low) + low;
		}
		/// <summary>
		/// Generates a random float within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public float Single(Range<float> range)
		{
			return this.Single(range.Min, range.Max);
		}

		#endregion
		#region double

		/// <summary>
		/// Generates a random double which is in [0, 1).
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual double Double()
		{
			ulong rand = (ulong)this.Int64();
			// Credit to http://stackoverflow.com/a/29122535
			// NOTE: The range for a ulong is [0, 2^64), but this is a much easier number to use
			return rand / 18446744073709551616.0;
		}
		/// <summary>
		/// Generates a random double within the specified range.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public virtual double Double(double low, double high)
		{
			// Get the range
			high = Mathx.Max(low, high);

			// Return
			return this.Double() * (high - low) + low;
		}
		/// <summary>
		/// Generates a random double within the specified range.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public double Double(Range<double> range)
		{
			return this.Double(range.Min, range.Max);
		}

		#endregion
		#region bool

		/// <summary>
		/// Generates a random boolean.
		/// </summary>
		/// <returns>The generated number.</returns>
		public virtual bool Boolean()
		{
			return (this.Int64() < 0);
		}

		#endregion
		#endregion
		#region Custom Types
		#region Math.Direction

		/// <summary>
		/// Generates a random normalized Direction angle.
		/// </summary>
		/// <returns>The generated number.</returns>
		public Direction Direction()
		{
			return (Direction)this.Single(Geometry.Direction.LowerBound, Geometry.Direction.UpperBound - float.Epsilon);
		}
		/// <summary>
		/// Generates a random Direction
		/// </summary>
		/// <param name="arc">The Direction range to select the random value from.</param>
		/// <returns></returns>
		public Direction Direction(Arc arc)
		{
			return arc.NearEdge + this.Single(0, (float)arc.Width);
		}

		#endregion
		#region Math.Angle

		/// <summary>
		/// Generates a random Angle, normalized from [0, 360).
		/// </summary>
		/// <returns>The generated number.</returns>
		public Angle Angle()
		{
			return (Angle)(this.Single() * (Mathx.PIf * 2));
		}
		/// <summary>
		/// Generates a random Angle.
		/// </summary>
		/// <param name="low">The lower bound of the generated numbers.</param>
		/// <param name="high">The upper bound of the generated numbers.</param>
		/// <returns>The generated number.</returns>
		public Angle Angle(Angle low, Angle high)
		{
			return (Angle)this.Single((float)low, (float)high);
		}
		/// <summary>
		/// Generates a random Angle.
		/// </summary>
		/// <param name="range">The range to generate the number within.</param>
		/// <returns>The generated number.</returns>
		public Angle Angle(Range<Angle> range)
		{
			return this.Angle(range.Min, range.Max);
		}

		#endregion
		#region Math.Vector2D

		/// <summary>
		/// Generates a random <see cref="Vector2D"/> which is guaranteed
		/// to be located inside the specified <see cref="Rect"/>.
		/// </summary>
		/// <param name="rect">A <see cref="Rect"/> representing the bounds to generate the point within.</param>
		/// <returns>A <see cref="Vector2D"/> representing the random point.</returns>
		public Vector2D PointInside(Rect rect)
		{
			float x = this.Single(rect.Left, rect.Right);
			float y = this.Single(rect.Top, rect.Bottom);
			return new Vector2D(x, y);
		}

		/// <summary>
		/// Generates a random <see cref="Vector2D"/> which is guaranteed
		/// to be located inside the specified <see cref="RotRect"/>.
		/// </summary>
		/// <param name="rotRect">
		/// A <see cref="RotRect"/> representing the bounds to generate the point within.
		/// </param>
		/// <returns>A <see cref="Vector2D"/> representing the random point.</returns>
		public Vector2D PointInside(RotRect rotRect)
		{
			return PointInside(rotRect.Rect).RotateAround(rotRect.Corner1, (float)rotRect.Rotation);
		}

		/// <summary>
		/// Generates a random <see cref="Vector2D"/> which is guaranteed
		/// to be located inside the specified <see cref="Circle"/>.
		/// </summary>
		/// <param name="circle">A <see cref="Circle"/> representing the bounds to generate the point within.</param>
		/// <returns>A <see cref="Vector2D"/> representing the random point.</returns>
		public Vector2D PointInside(Circle circle)
		{
			// Generate a random angle
			float angle = this.Single(0f, Mathx.PIf * 2);
			// Generate a random length
			float a = this.Single() + this.Single();
			float radius = (a > 1) ? (2f - a) : a;

			// Return a Vector2D located withint the Circle
			return circle.Center + new Vector2D(radius * Mathx.Cos(angle), radius * Mathx.Sin(angle)) * circle.Radius;
		}

		#endregion
		#endregion
		#region Array
		#region byte

		/// <summary>
		/// Generates random bytes and places them in the specified 
		/// byte array.
		/// </summary>
		/// <param name="buf">The buffer to receive the generated bytes.</param>
		public void FillBytes(byte[] buf)
		{
			if (buf == null)
			{
				throw new ArgumentNullException("buf");
			}

			this.FillBytes(buf, 0, buf.Length);
		}
		/// <summary>
		/// Generates random bytes and places them in the specified 
		/// byte array.
		/// </summary>
		/// <param name="buf">The buffer to receive the generated bytes.</param>
		/// <param name="index">The index to begin storing the generated bytes.</param>
		/// <param name="count">The number of bytes to generate.</param>
		public virtual void FillBytes(byte[] buf, int index, int count)
		{
			if (buf == null)
			{
				throw new ArgumentNullException("buf");
			}

			// By default, call UInt8() repeatedly
			for (int i = 0; i < count; i++)
			{
				buf[index + i] = this.UInt8();
			}
		}

		#endregion
		#region T[]

		/// <summary>
		/// Randomizes the order of the elements in the specified array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="array">The array to randomize.</param>
		public void RandomizeOrder<T>(T[] array)
		{
			this.RandomizeOrder(array, 0, array.Length);
		}
		/// <summary>
		/// Randomizes the order of the elements in the specified segment of an array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="array">The array to manipulate.</param>
		/// <param name="index">The inclusive index of the first element to manipulate.</param>
		/// <param name="count">The number of elements to manipulate.</param>
		public void RandomizeOrder<T>(T[] array, int index, int count)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			// Loop through indices in the source array
			for (int i = index; i < index + count; i++)
			{
				int random = this.Int32(i, index + count - 1);
				Util.Swap(ref array[i], ref array[random]);
			}
		}

		#endregion
		#region IList<T>

		/// <summary>
		/// Randomizes the order of the elements in the specified array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="list">The array to randomize.</param>
		public void RandomizeOrder<T>(IList<T> list)
		{
			this.RandomizeOrder(list, 0, list.Count);
		}
		/// <summary>
		/// Randomizes the order of the elements in the specified segment of an array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="list">The list to manipulate.</param>
		/// <param name="index">The inclusive index of the first element to manipulate.</param>
		/// <param name="count">The number of elements to manipulate.</param>
		public void RandomizeOrder<T>(IList<T> list, int index, int count)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			// Loop through indices in the source list
			for (int i = index; i < index + count; i++)
			{
				int random = this.Int32(i, index + count - 1);
				T temp = list[i];
				list[i] = list[random];
				list[random] = temp;
			}
		}

		#endregion
		#region SelectElement

		/// <summary>
		/// Selects a random element from the specified array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="array">The array to randomize.</param>
		/// <returns>The randomly selected element.</returns>
		public T SelectElement<T>(T[] array)
		{
			return this.SelectElement(array, 0, array.Length);
		}
		/// <summary>
		/// Selects a random element from the specified segment of an array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="array">The array to manipulate.</param>
		/// <param name="index">The inclusive index of the first element to select from.</param>
		/// <param name="count">The number of elements which will be used as the selection range.</param>
		/// <returns>The randomly selected element.</returns>
		public T SelectElement<T>(T[] array, int index, int count)
		{
			return array[this.Int32(index, index + count - 1)];
		}
		/// <summary>
		/// Selects a random element from the specified array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="list">The list to randomize.</param>
		/// <returns>The randomly selected element.</returns>
		public T SelectElement<T>(IList<T> list)
		{
			return this.SelectElement(list, 0, list.Count);
		}
		/// <summary>
		/// Selects a random element from the specified segment of an array.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the array.</typeparam>
		/// <param name="list">The array to manipulate.</param>
		/// <param name="index">The inclusive index of the first element to select from.</param>
		/// <param name="count">The number of elements which will be used as the selection range.</param>
		/// <returns>The randomly selected element.</returns>
		public T SelectElement<T>(IList<T> list, int index, int count)
		{
			return list[this.Int32(index, index + count - 1)];
		}

		#endregion
		#region RemoveElement

		/// <summary>
		/// Selects and removes a random element from the specified list.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the list.</typeparam>
		/// <param name="list">The list to randomize.</param>
		/// <returns>The randomly selected element.</returns>
		public T RemoveElement<T>(IList<T> list)
		{
			return this.RemoveElement(list, 0, list.Count);
		}
		/// <summary>
		/// Selects and removes a random element from the specified list of an list.
		/// </summary>
		/// <typeparam name="T">The type of data stored in the list.</typeparam>
		/// <param name="list">The list to manipulate.</param>
		/// <param name="index">The inclusive index of the first element to select from.</param>
		/// <param name="count">The number of elements which will be used as the selection range.</param>
		/// <returns>The randomly selected element.</returns>
		public T RemoveElement<T>(IList<T> list, int index, int count)
		{
			// Select a random index within the range
			int indx = this.Int32(index, index + count - 1);
			// Return the element in that index
			T element = list[indx];
			list.RemoveAt(indx);
			return element;
		}

		#endregion
		#endregion

		#region Vector2D

		/// <summary>
		/// Generates a random <see cref="Vector2D"/>.
		/// </summary>
		/// <returns>The generated <see cref="Vector2D"/>.</returns>
		public Vector2D Vector2D()
		{
			return new Vector2D(this.Single(), this.Single());
		}
		/// <summary>
		/// Generates a random <see cref="Vector2D"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generate <see cref="Vector2D"/>.</returns>
		public Vector2D Vector2D(Vector2D low, Vector2D high)
		{
			return new Vector2D(this.Single(low.X, high.X), this.Single(low.Y, high.Y));
		}
		/// <summary>
		/// Generates a random <see cref="Vector2D"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="Vector2D"/>.</returns>
		public Vector2D Vector2D(Range<Vector2D> range)
		{
			return this.Vector2D(range.Min, range.Max);
		}

		#endregion
		#region IntVector2D

		/// <summary>
		/// Generates a random <see cref="IntVector2D"/>.
		/// </summary>
		/// <returns>The generated <see cref="IntVector2D"/>.</returns>
		public IntVector2D IntVector2D()
		{
			return new IntVector2D(this.Int32(), this.Int32());
		}
		/// <summary>
		/// Generates a random <see cref="IntVector2D"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generates <see cref="IntVector2D"/>.</returns>
		public IntVector2D IntVector2D(IntVector2D low, IntVector2D high)
		{
			return new IntVector2D(this.Int32(low.X, high.X), this.Int32(low.Y, high.Y));
		}
		/// <summary>
		/// Generates a random <see cref="IntVector2D"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="IntVector2D"/>.</returns>
		public IntVector2D IntVector2D(Range<IntVector2D> range)
		{
			return this.IntVector2D(range.Min, range.Max);
		}

		#endregion
		#region Vector3D

		/// <summary>
		/// Generates a random <see cref="Vector3D"/>.
		/// </summary>
		/// <returns>The generated <see cref="Vector3D"/>.</returns>
		public Vector3D Vector3D()
		{
			return new Vector3D(this.Single(), this.Single(), this.Single());
		}
		/// <summary>
		/// Generates a random <see cref="Vector3D"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generated <see cref="Vector3D"/>.</returns>
		public Vector3D Vector3D(Vector3D low, Vector3D high)
		{
			return new Vector3D(this.Single(low.X, high.X), this.Single(low.Y, high.Y), this.Single(low.Z, high.Z));
		}
		/// <summary>
		/// Generates a random <see cref="Vector3D"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="Vector3D"/>.</returns>
		public Vector3D Vector3D(Range<Vector3D> range)
		{
			return this.Vector3D(range.Min, range.Max);
		}

		#endregion
		#region IntVector3D

		/// <summary>
		/// Generates a random <see cref="IntVector3D"/>.
		/// </summary>
		/// <returns>The generated <see cref="IntVector3D"/>.</returns>
		public IntVector3D IntVector3D()
		{
			return new IntVector3D(this.Int32(), this.Int32(), this.Int32());
		}
		/// <summary>
		/// Generates a random <see cref="IntVector3D"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generated <see cref="IntVector3D"/>.</returns>
		public IntVector3D IntVector3D(IntVector3D low, IntVector3D high)
		{
			return new IntVector3D(this.Int32(low.X, high.X), this.Int32(low.Y, high.Y), this.Int32(low.Z, high.Z));
		}
		/// <summary>
		/// Generates a random <see cref="IntVector3D"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="IntVector3D"/>.</returns>
		public IntVector3D IntVector3D(Range<IntVector3D> range)
		{
			return this.IntVector3D(range.Min, range.Max);
		}

		#endregion
		#region Vector4D

		/// <summary>
		/// Generates a random <see cref="Vector4D"/>.
		/// </summary>
		/// <returns>The generated <see cref="Vector4D"/>.</returns>
		public Vector4D Vector4D()
		{
			return new Vector4D(this.Single(), this.Single(), this.Single(), this.Single());
		}
		/// <summary>
		/// Generates a random <see cref="Vector4D"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generated <see cref="Vector4D"/>.</returns>
		public Vector4D Vector4D(Vector4D low, Vector4D high)
		{
			return new Vector4D(this.Single(low.X, high.X), this.Single(low.Y, high.Y), this.Single(low.Z, high.Z), this.Single(low.W, high.W));
		}
		/// <summary>
		/// Generates a random <see cref="Vector4D"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="Vector4D"/>.</returns>
		public Vector4D Vector4D(Range<Vector4D> range)
		{
			return this.Vector4D(range.Min, range.Max);
		}

		#endregion
		#region IntVector4D

		/// <summary>
		/// Generates a random <see cref="IntVector4D"/>.
		/// </summary>
		/// <returns>The generated <see cref="IntVector4D"/>.</returns>
		public IntVector4D IntVector4D()
		{
			return new IntVector4D(this.Int32(), this.Int32(), this.Int32(), this.Int32());
		}
		/// <summary>
		/// Generates a random <see cref="IntVector4D"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generated <see cref="IntVector4D"/>.</returns>
		public IntVector4D IntVector4D(IntVector4D low, IntVector4D high)
		{
			return new IntVector4D(this.Int32(low.X, high.X), this.Int32(low.Y, high.Y), this.Int32(low.Z, high.Z), this.Int32(low.W, high.W));
		}
		/// <summary>
		/// Generates a random <see cref="IntVector4D"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="IntVector4D"/>.</returns>
		public IntVector4D IntVector4D(Range<IntVector4D> range)
		{
			return this.IntVector4D(range.Min, range.Max);
		}

		#endregion
		#region Color

		/// <summary>
		/// Generates a random <see cref="Color"/>.
		/// </summary>
		/// <returns>The generated <see cref="Color"/>.</returns>
		public Color Color()
		{
			return new Color(this.Single(), this.Single(), this.Single(), this.Single());
		}
		/// <summary>
		/// Generates a random <see cref="Color"/>.
		/// </summary>
		/// <param name="alpha">The alpha of the generated color.</param>
		/// <returns>The generated <see cref="Color"/>.</returns>
		public Color Color(float alpha)
		{
			return new Color(this.Single(), this.Single(), this.Single(), alpha);
		}
		/// <summary>
		/// Generates a random <see cref="Color"/>.
		/// </summary>
		/// <param name="low">The minimum possible value for each respective component generated.</param>
		/// <param name="high">The maximum possible value for each respective component generated.</param>
		/// <returns>The generated <see cref="Color"/>.</returns>
		public Color Color(Color low, Color high)
		{
			return new Color(this.Single(low.R, high.R), this.Single(low.G, high.G), this.Single(low.B, high.B), this.Single(low.A, high.A));
		}
		/// <summary>
		/// Generates a random <see cref="Color"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="Color"/>.</returns>
		public Color Color(Range<Color> range)
		{
			return this.Color(range.Min, range.Max);
		}
			
		#endregion
		#region Time

		/// <summary>
		/// Generates a random <see cref="Time"/>.
		/// </summary>
		/// <returns>The generated <see cref="Time"/>.</returns>
		public Time Time()
		{
			return (Time)this.Double();
		}
		/// <summary>
		/// Generates a random <see cref="Time"/>.
		/// </summary>
		/// <param name="low">The minimum Time value that can be generated.</param>
		/// <param name="high">The maximum Time value that can be generated.</param>
		/// <returns>The generated <see cref="Time"/>.</returns>
		public Time Time(Time low, Time high)
		{
			return (Time)this.Double((double)low, (double)high);
		}
		/// <summary>
		/// Generates a random <see cref="Time"/>.
		/// </summary>
		/// <param name="range">The range to generate values with.</param>
		/// <returns>The generated <see cref="Time"/>.</returns>
		public Time Time(Range<Time> range)
		{
			return this.Time(range.Min, range.Max);
		}

		#endregion
	}
}
