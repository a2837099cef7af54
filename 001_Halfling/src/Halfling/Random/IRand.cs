/*
 * Declares random generators for integers, floats, booleans, directions, angles, vectors, colors
 * and times, plus helpers that fill bytes, shuffle and pick elements. Most types come in three
 * overloads: unbounded, between low and high, and from a Range<T>.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Random
{
	/// <summary>
	/// A source of random values (the surface of <see cref="Rand"/>).
	/// </summary>
	public interface IRand
	{
		/// <summary>
		/// The unbounded UInt64 is listed apart from its bounded overloads but behaves as their
		/// counterpart.
		/// </summary>
		ulong UInt64();
		sbyte Int8();
		sbyte Int8(sbyte low, sbyte high);
		sbyte Int8(Range<sbyte> range);
		byte UInt8();
		byte UInt8(byte low, byte high);
		byte UInt8(Range<byte> range);
		short Int16();
		short Int16(short low, short high);
		short Int16(Range<short> range);
		ushort UInt16();
		ushort UInt16(ushort low, ushort high);
		ushort UInt16(Range<ushort> range);
		int Int32();
		int Int32(int low, int high);
		int Int32(Range<int> range);
		uint UInt32();
		uint UInt32(uint low, uint high);
		uint UInt32(Range<uint> range);
		long Int64();
		long Int64(long low, long high);
		long Int64(Range<long> range);
		ulong UInt64(ulong low, ulong high);
		ulong UInt64(Range<ulong> range);
		float Single();
		float Single(float low, float high);
		float Single(Range<float> range);
		double Double();
		double Double(double low, double high);
		double Double(Range<double> range);
		bool Boolean();
		/// <summary>
		/// A Direction from a Range&lt;Direction&gt; goes through
		/// Rand.Direction(Range&lt;Direction&gt;), which is not part of this interface. It turns
		/// the range into an Arc for this overload.
		/// </summary>
		Direction Direction();
		Direction Direction(Arc arc);
		Angle Angle();
		Angle Angle(Angle low, Angle high);
		Angle Angle(Range<Angle> range);
		/// <summary>
		/// Returns a point inside the given rectangle; PointInCircle does the same for a circle.
		/// </summary>
		Vector2D PointInRect(Rect rect);
		Vector2D PointInCircle(Circle circle);
		void FillBytes(byte[] buf);
		/// <summary>
		/// Fills only count bytes starting at index and leaves the rest of buf unchanged.
		/// </summary>
		void FillBytes(byte[] buf, int index, int count);
		/// <summary>
		/// Returns nothing, so the shuffle must rearrange the given array or list in place. The
		/// index/count overloads limit it to that slice.
		/// </summary>
		void RandomizeOrder<T>(T[] array);
		void RandomizeOrder<T>(T[] array, int index, int count);
		void RandomizeOrder<T>(IList<T> list);
		void RandomizeOrder<T>(IList<T> list, int index, int count);
		/// <summary>
		/// Returns one element from the array, or from the index/count slice in that overload.
		/// </summary>
		T SelectElement<T>(T[] array);
		T SelectElement<T>(T[] array, int index, int count);
		T SelectElement<T>(IList<T> list);
		T SelectElement<T>(IList<T> list, int index, int count);
		Vector2D Vector2D();
		Vector2D Vector2D(Vector2D low, Vector2D high);
		Vector2D Vector2D(Range<Vector2D> range);
		IntVector2D IntVector2D();
		IntVector2D IntVector2D(IntVector2D low, IntVector2D high);
		IntVector2D IntVector2D(Range<IntVector2D> range);
		Vector3D Vector3D();
		Vector3D Vector3D(Vector3D low, Vector3D high);
		Vector3D Vector3D(Range<Vector3D> range);
		IntVector3D IntVector3D();
		IntVector3D IntVector3D(IntVector3D low, IntVector3D high);
		IntVector3D IntVector3D(Range<IntVector3D> range);
		Vector4D Vector4D();
		Vector4D Vector4D(Vector4D low, Vector4D high);
		Vector4D Vector4D(Range<Vector4D> range);
		IntVector4D IntVector4D();
		IntVector4D IntVector4D(IntVector4D low, IntVector4D high);
		IntVector4D IntVector4D(Range<IntVector4D> range);
		Color Color();
		/// <summary>
		/// Unlike the other Color overloads, this one takes a fixed alpha value rather than a
		/// range.
		/// </summary>
		Color Color(float alpha);
		Color Color(Color low, Color high);
		Color Color(Range<Color> range);
		Time Time();
		Time Time(Time low, Time high);
		Time Time(Range<Time> range);
	}
}
