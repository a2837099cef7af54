using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Logging;
using Halfling.Serialization;

namespace Halfling.Graphics
{
	/// <summary>
	///     A segment-shaped collection of two custom vertices that can be drawn onto the screen.
	///     This can be faster and easier to implement than implementing the custom primitive as a class.
	///     Also, all Seg's can be handled the same way as far as the GraphicsManager goes, so it is
	///     easy to create collections of vertices with different sizes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[SerializeContent(Explicit = true)]
	public partial struct Seg : ICustomPrimitive
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="v1">First vertex.</param>
		/// <param name="v2">Second vertex.</param>
		public Seg(Vert v1, Vert v2)
			: this()
		{
			V1 = v1;
			V2 = v2;
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="seg">Position.</param>
		public Seg(Segment seg)
			: this(seg, Color.White, DefaultUVSegment)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="point1">Location of vertex 1.</param>
		/// <param name="point2">Location of vertex 2.</param>
		public Seg(Vector2D point1, Vector2D point2)
			: this(point1, point2, Color.White, DefaultUVSegment)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="seg">Position.</param>
		/// <param name="color">Color.</param>
		public Seg(Segment seg, Color color)
			: this(seg, color, DefaultUVSegment)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="point1">Location of vertex 1.</param>
		/// <param name="point2">Location of vertex 2.</param>
		/// <param name="color">Color.</param>
		public Seg(Vector2D point1, Vector2D point2, Color color)
			: this(point1, point2, color, DefaultUVSegment)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="seg">Position.</param>
		/// <param name="uvSeg">UV coorindates.</param>
		public Seg(Segment seg, Segment uvSeg)
			: this(seg, Color.White, uvSeg)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="point1">Location of vertex 1.</param>
		/// <param name="point2">Location of vertex 2.</param>
		/// <param name="uvSeg">UV coorindates.</param>
		public Seg(Vector2D point1, Vector2D point2, Segment uvSeg)
			: this(point1, point2, Color.White, uvSeg)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="seg">Position.</param>
		/// <param name="color">Color.</param>
		/// <param name="uvSeg">UV coorindates.</param>
		public Seg(Segment seg, Color color, Segment uvSeg)
			: this(seg.Point1, seg.Point2, color, uvSeg)
		{ }

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Seg" /> struct.
		/// </summary>
		/// <param name="point1">Location of vertex 1.</param>
		/// <param name="point2">Location of vertex 2.</param>
		/// <param name="color">Color.</param>
		/// <param name="uvSeg">UV coorindates.</param>
		public Seg(Vector2D point1, Vector2D point2, Color color, Segment uvSeg)
			: this()
		{
			// Fill V1
			V1.Location.X = point1.X;
			V1.Location.Y = point1.Y;
			V1.Location.Z = 0f;
			V1.Color = color;
			V1.TextureUV.X = uvSeg.Point1.X;
			V1.TextureUV.Y = uvSeg.Point1.Y;

			// Fill V2
			V2.Location.X = point2.X;
			V2.Location.Y = point2.Y;
			V2.Location.Z = 0f;
			V2.Color = color;
			V2.TextureUV.X = uvSeg.Point2.X;
			V2.TextureUV.Y = uvSeg.Point2.Y;
		}

		/// <summary>
		///     Sets the position of the line segment, not modifying Z, vertex color, or UVs.
		/// </summary>
		/// <param name="seg">Position.</param>
		public void SetPosition(Segment seg)
		{
			V1.Location.X = seg.Point1.X;
			V1.Location.Y = seg.Point1.Y;
			V2.Location.X = seg.Point2.X;
			V2.Location.Y = seg.Point2.Y;
		}

		/// <summary>
		///     Rotates the segment around the specified point.
		/// </summary>
		/// <param name="radians">Value of rotation, in radians.</param>
		/// <param name="point">Point to rotate around.</param>
		public void RotateAround(float radians, Vector2D point)
		{
			float cos = Mathx.Cos(radians);
			float sin = Mathx.Sin(radians);
			Vector2D vPoint1 = (Vector2D)V1.Location - point;
			Vector2D vPoint2 = (Vector2D)V2.Location - point;
			V1.Location = new Vector3D((vPoint1.X * cos) - (vPoint1.Y * sin) + point.X, (vPoint1.X * sin) + (vPoint1.Y * cos) + point.Y, V1.Location.Z);
			V2.Location = new Vector3D((vPoint2.X * cos) - (vPoint2.Y * sin) + point.X, (vPoint2.X * sin) + (vPoint2.Y * cos) + point.Y, V2.Location.Z);
		}

		/// <summary>
		///     Sets the Z value of the primitive, not modifying vertex color, position, or UVs.
		/// </summary>
		/// <param name="z">New Z value.</param>
		public void SetZ(float z)
		{
			V1.Location.Z = z;
			V2.Location.Z = z;
		}

		/// <summary>
		///     Sets the color of the poly primitive, not modifying position, UVs, or Z.
		/// </summary>
		/// <param name="color">New color.</param>
		public void SetColor(Color color)
		{
			V1.Color = color;
			V2.Color = color;
		}

		/// <summary>
		///     Sets the UVs of the poly primitive, not modifying Z, vertex color, or position.
		/// </summary>
		/// <param name="uvSeg">UV coorindates.</param>
		public void SetUVs(Segment uvSeg)
		{
			V1.TextureUV = uvSeg.Point1;
			V2.TextureUV = uvSeg.Point2;
		}

		/// <summary>
		///     Determines if the Seg has the same exact values in its fields as another Seg.
		/// </summary>
		/// <param name="obj">The Seg to compare against.</param>
		/// <returns>True if the same, false if not.</returns>
		public override bool Equals(object obj)
		{
			return (obj is Seg) && Equals((Seg)obj);
		}

		/// <summary>
		///     Determines if the Seg has the same exact values in its fields as another Seg.
		/// </summary>
		/// <param name="seg">The Seg to compare against.</param>
		/// <returns>True if the same, false if not.</returns>
		public bool Equals(Seg seg)
		{
			return V1.Equals(seg.V1) && V2.Equals(seg.V2);
		}

		/// <summary>
		///     Gets a hash code for the Seg.
		/// </summary>
		/// <returns>A hash code for the Seg.</returns>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = (hash * 23) + V1.GetHashCode();
			hash = (hash * 23) + V2.GetHashCode();
			return hash;
		}

		/// <summary>
		///     Determines equality between two Seg structs.
		/// </summary>
		/// <param name="seg1">First Seg.</param>
		/// <param name="seg2">Second Seg.</param>
		/// <returns>True if both Seg structs are equal; otherwise false.</returns>
		public static bool operator ==(Seg seg1, Seg seg2)
		{
			return seg1.Equals(seg2);
		}

		/// <summary>
		///     Determines inequality between two Seg structs.
		/// </summary>
		/// <param name="seg1">First Seg.</param>
		/// <param name="seg2">Second Seg.</param>
		/// <returns>True if both Seg structs are unequal; otherwise false.</returns>
		public static bool operator !=(Seg seg1, Seg seg2)
		{
			return !seg1.Equals(seg2);
		}

		/// <summary>
		///     Blits the primitive's vertices to destination memory pointer.
		/// </summary>
		/// <param name="dest">Destination pointer.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitTo(byte* dest)
		{
			*(Seg*)dest = this;
		}

		/// <summary>
		///     Blits the primitive's vertices from a source memory pointer.
		///     This basically deserializes this structure from the memory pointer.
		/// </summary>
		/// <param name="source">Source pointer.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitFrom(byte* source)
		{
			this = *(Seg*)source;
		}

		/// <summary>
		///     Writes the primitive's vertex stream indices to a destination memory pointer.
		/// </summary>
		/// <param name="startIndex">Starting vertex index value.</param>
		/// <param name="dest">Destination pointer for indices.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal unsafe void WriteIndicesTo(ushort startIndex, ushort* dest)
		{
			// Clockwise ordering
			*dest = startIndex;
			dest[1] = (ushort)(startIndex + 1);
		}

		private static readonly Segment DefaultUVSegment = new Segment(new Vector2D(0f, 0f), new Vector2D(1f, 1f));
	}
}
