using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Serialization;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 2D line segment with both endpoints inclusive.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial struct Segment : IComparable, IFormattable
	{
		#region Properties, Fields, and Indexer

		/// <summary>
		/// Gets the line that runs through this segment.
		/// </summary>
		public Line Line
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Line(Point1, Point2);
			}
		}

		/// <summary>
		/// Gets the length of the segment.
		/// </summary>
		public float Length
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Point1.DistanceTo(Point2);
			}
		}

		/// <summary>
		/// Gets the length of the segment, squared.
		/// </summary>
		public float LengthSquared
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Point1.DistanceSquaredTo(Point2);
			}
		}

		/// <summary>
		/// Gets whether the segment is valid.  Segments are considered valid
		/// when their points are not equal.
		/// </summary>
		public bool IsValid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Point1 != Point2;
			}
		}

		/// <summary>
		/// Gets whether this segment is vertical.
		/// <see cref="IsValid">Validity</see> is not considered.
		/// </summary>
		public bool IsVertical
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Point1.X == Point2.X;
			}
		}

		/// <summary>
		/// Gets whether this segment is horizontal.
		/// <see cref="IsValid">Validity</see> is not considered.
		/// </summary>
		public bool IsHorizontal
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Point1.Y == Point2.Y;
			}
		}

		/// <summary>
		/// Gets the middle of this segment.
		/// </summary>
		public Vector2D Center
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return (Point1 + Point2) / 2;
			}
		}

		/// <summary>
		/// Gets a rectangle that contains this segment.
		/// </summary>
		public Rect BoundingRect
		{
			get
			{
				var result = new Rect();
				if (Point1.X <= Point2.X)
				{
					result.Left = Point1.X;
					result.Right = Point2.X;
				}
				else
				{
					result.Left = Point2.X;
					result.Right = Point1.X;
				}
				if (Point1.Y <= Point2.Y)
				{
					result.Top = Point1.Y;
					result.Bottom = Point2.Y;
				}
				else
				{
					result.Top = Point2.Y;
					result.Bottom = Point1.Y;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets a circle that contains this segment.
		/// </summary>
		public Circle BoundingCircle
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Circle(Center, Length / 2);
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a new <see cref="Segment"/> structure with the specified points.
		/// </summary>
		/// <param name="point1">The first point.</param>
		/// <param name="point2">The second point.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment(Vector2D point1, Vector2D point2)
		{
			Point1 = point1;
			Point2 = point2;
		}

		static Segment()
		{
			Zero = new Segment(Vector2D.Zero, Vector2D.Zero);
		}

		#endregion

		#region Methods

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Deconstruct(out Vector2D point1, out Vector2D point2)
		{
			point1 = Point1;
			point2 = Point2;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to this Segment.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with this Segment.</param>
		/// <returns>
		/// True if the specified <see cref="System.Object"/> is equal to
		/// this Segment; false otherwise.
		/// </returns>
		public override bool Equals(object obj)
		{
			// if obj isn't our type, return false
			if (!(obj is Segment)) return false;

			// convert obj to out type and use specialized Equals()
			Segment seg = (Segment)obj;
			return Equals(seg);
		}

		/// <summary>
		/// Determines whether the specified Segment possesses the same value as this Segment.
		/// </summary>
		/// <param name="seg">The Segment to compare with this Segment.</param>
		/// <returns>True if the specified Segment possesses the same value as this Segment; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Segment seg)
		{
			return Point1.Equals(seg.Point1) && Point2.Equals(seg.Point2);
		}

		/// <summary>
		/// Compares this instance to the specified object and returns an
		/// indication of their relative values.
		/// </summary>
		/// <param name="obj">An object to compare to this instance.</param>
		/// <returns>
		/// A signed number indicating the relative values of this instance
		/// and the obj parameter.
		/// </returns>
		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Segment)obj);
		}

		/// <summary>
		/// Compares one instance to another instance and returns an indication
		/// of their relative values.
		/// </summary>
		/// <param name="seg">The segment to compare to this instance.</param>
		/// <returns>
		/// A signed number indicating the relative values of this instance
		/// and the other parameter.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int CompareTo(Segment seg)
		{
			int result = Point1.CompareTo(seg.Point1);
			return result != 0 ? result : Point2.CompareTo(seg.Point2);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			int result = 17;
			result = result * 23 + Point1.GetHashCode();
			result = result * 23 + Point2.GetHashCode();
			return result;
		}

		/// <summary>
		/// Rotates the shape around a point.
		/// </summary>
		/// <param name="point">The point at which the shape will turn.</param>
		/// <param name="radians">The angle to rotate, in radians.</param>
		/// <returns>The shape rotated around the specified point.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment RotateAround(Vector2D point, float radians)
		{
			return new Segment(
				Point1.RotateAround(point, radians),
				Point2.RotateAround(point, radians)
			);
		}
		IShape I2DShape.RotateAround(Vector2D point, float radians)
		{
			return RotateAround(point, radians);
		}

		/// <summary>
		/// Rotates the shape around the point `(0, 0)`.
		/// </summary>
		/// <param name="radians">The angle to rotate, in radians.</param>
		/// <returns>The shape rotated around the specified point.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment RotateAroundOrigin(float radians)
		{
			return new Segment(
				Point1.RotateAroundOrigin(radians),
				Point2.RotateAroundOrigin(radians)
			);
		}
		IShape I2DShape.RotateAroundOrigin(float radians)
		{
			return RotateAroundOrigin(radians);
		}

		/// <summary>Determines whether the specified shape is entirely inside this segment.</summary>
		/// <param name="s">A shape to test against this segment.</param>
		/// <returns>True if the specified shape is entirely inside this segment; false otherwise.</returns>
		public bool Contains(IShape s) { return GeometryHelpers.Contains(this, s); }

		/// <summary>
		/// Determines whether the <see cref="Segment"/> contains the specified <see cref="Vector2D"/>.
		/// </summary>
		/// <param name="point">A point to test.</param>
		/// <returns>True if the <see cref="Vector2D"/> is contained within the <see cref="Segment"/>; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vector2D point)
		{
			float lenSquared = LengthSquared;
			return
				Line.Contains(point) &&
				Point1.DistanceSquaredTo(point) <= lenSquared &&
				Point2.DistanceSquaredTo(point) <= lenSquared;
		}

		/// <summary>
		/// Determines whether the <see cref="Segment"/> contains the specified <see cref="Segment"/>.
		/// </summary>
		/// <param name="seg">The <see cref="Segment"/> to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> contains the specified <see cref="Segment"/>; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Segment seg)
		{
			return Contains(seg.Point1) && Contains(seg.Point2);
		}

		/// <summary>
		/// Determines whether the <see cref="Segment"/> contains the specified <see cref="Circle"/>.
		/// </summary>
		/// <param name="circle">The <see cref="Circle"/> to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> contains the specified <see cref="Circle"/>; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Circle circle)
		{
			return circle.Radius == 0 && Contains(circle.Center);
		}

		/// <summary>
		/// Determines whether the <see cref="Segment"/> contains the specified <see cref="Rect"/>.
		/// </summary>
		/// <param name="rect">The <see cref="Rect"/> to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> contains the specified <see cref="Rect"/>; false otherwise.
		/// </returns>
		public bool Contains(Rect rect)
		{
			if (IsHorizontal)
			{
				if (rect.Height != 0 || rect.Y != Point1.Y)
					return false;
				else if (Point1.X < Point2.X)
					return rect.Left >= Point1.X && rect.Right <= Point2.X;
				else
					return rect.Left >= Point2.X && rect.Right <= Point1.X;
			}
			else if (IsVertical)
			{
				if (rect.Width != 0 || rect.X != Point1.X)
					return false;
				else if (Point1.Y < Point2.Y)
					return rect.Top >= Point1.Y && rect.Bottom <= Point2.Y;
				else
					return rect.Top >= Point2.Y && rect.Bottom <= Point1.Y;
			}
			else
			{
				return
					rect.Width == 0 && rect.Height == 0 &&
					Contains(rect.Location);
			}
		}

		/// <summary>
		/// Determines whether the <see cref="Segment"/> contains the specified <see cref="RotRect"/>.
		/// </summary>
		/// <param name="rr">The <see cref="RotRect"/> to test.</param>
		/// <returns>True if the <see cref="Segment"/> contains the specified <see cref="RotRect"/>; false otherwise.</returns>
		public bool Contains(RotRect rr)
		{
			if (rr.Rotation == Direction.Zero)
				return Contains(rr.Rect);
			else
				return RotateAround(rr.Location, -(float)rr.Rotation).Contains(rr.Rect);
		}

		/// <summary>
		/// Determines whether the <see cref="Segment"/> contains the specified <see cref="Sector"/>.
		/// </summary>
		/// <param name="sector">The <see cref="Sector"/> to test.</param>
		/// <returns>True if the <see cref="Segment"/> contains the specified <see cref="Sector"/>; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Sector sector)
		{
			return sector.Circle.Radius == 0 && Contains(sector.Circle.Center);
		}

		bool IShapeMethods<Line>.Contains(Line line) { return false; }
		bool IShapeMethods<Ray>.Contains(Ray ray) { return false; }

		bool IShapeMethods<IShape>.ContainedBy(IShape s) { return GeometryHelpers.ContainedBy(this, s); }
		bool IShapeMethods<Circle>.ContainedBy(Circle circle) { return circle.Contains(this); }
		bool IShapeMethods<Line>.ContainedBy(Line line) { return line.Contains(this); }
		bool IShapeMethods<Ray>.ContainedBy(Ray ray) { return ray.Contains(this); }
		bool IShapeMethods<Rect>.ContainedBy(Rect rect) { return rect.Contains(this); }
		bool IShapeMethods<RotRect>.ContainedBy(RotRect rr) { return rr.Contains(this); }
		bool IShapeMethods<Sector>.ContainedBy(Sector sector) { return sector.Contains(this); }
		bool IShapeMethods<Segment>.ContainedBy(Segment segment) { return segment.Contains(this); }
		bool IShapeMethods<Vector2D>.ContainedBy(Vector2D point) { return point == Point1 && point == Point2; }

		public bool IntersectsWith(IShape s)
		{
			return GeometryHelpers.IntersectsWith(this, s);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="Segment"/>.
		/// </summary>
		/// <param name="segment">A segment to test.</param>
		/// <param name="excludeOurPoint1">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at this segment's <see cref="Point1"/>.
		/// </param>
		/// <param name="excludeOurPoint2">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at this segment's <see cref="Point2"/>.
		/// </param>
		/// <param name="excludeTheirPoint1">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at the specified segment's <paramref name="segment.Point1">Point1</paramref>.
		/// </param>
		/// <param name="excludeTheirPoint2">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at the specified segment's <paramref name="segment.Point2">Point2</paramref>.
		/// </param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="Segment"/>;
		/// false otherwise.
		/// </returns>
		public bool IntersectsWith(
			Segment segment,
			bool excludeOurPoint1 = false,
			bool excludeOurPoint2 = false,
			bool excludeTheirPoint1 = false,
			bool excludeTheirPoint2 = false)
		{
			Vector2D a = segment.Point1;
			Vector2D b = segment.Point2;
			Vector2D c = Point1;
			Vector2D d = Point2;

			float p0x = a.X;
			float p1x = b.X;
			float p2x = c.X;
			float p3x = d.X;

			float p0y = a.Y;
			float p1y = b.Y;
			float p2y = c.Y;
			float p3y = d.Y;

			float s1x = p1x - p0x;
			float s1y = p1y - p0y;
			float s2x = p3x - p2x;
			float s2y = p3y - p2y;

			float divisor = (-s2x * s1y + s1x * s2y);
			if (divisor == 0)
				return false;

			float s = (-s1y * (p0x - p2x) + s1x * (p0y - p2y)) / divisor;
			float t = (s2x * (p0y - p2y) - s2y * (p0x - p2x)) / divisor;

			return
				GeometryHelpers.GreaterThan(t, 0, excludeTheirPoint1) &&
				GeometryHelpers.LessThan(t, 1, excludeTheirPoint2) &&
				GeometryHelpers.GreaterThan(s, 0, excludeOurPoint1) &&
				GeometryHelpers.LessThan(s, 1, excludeOurPoint2);
		}
		bool IShapeMethods<Segment>.IntersectsWith(Segment segment)
		{
			return IntersectsWith(segment);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="Ray"/>.
		/// </summary>
		/// <param name="ray">A ray to test.</param>
		/// <param name="excludeOurPoint1">
		/// True to exclude the point at which the line segment and ray intersect if this point
		/// is at this segment's <see cref="Point1"/>.
		/// </param>
		/// <param name="excludeOurPoint2">
		/// True to exclude the point at which the line segment and ray intersect if this point
		/// is at this segment's <see cref="Point2"/>.
		/// </param>
		/// <param name="excludeTheirPoint1">
		/// True to exclude the point at which the line segment and ray intersect if this point
		/// is at the specified ray's <see cref="Ray.Point1"/>.
		/// </param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="Ray"/>;
		/// false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Ray ray,
			bool excludeOurPoint1 = false, bool excludeOurPoint2 = false, bool excludeTheirPoint1 = false)
		{
			return ray.IntersectsWith(this, excludeTheirPoint1, excludeOurPoint1, excludeOurPoint2);
		}
		bool IShapeMethods<Ray>.IntersectsWith(Ray ray)
		{
			return IntersectsWith(ray);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="Line"/>.
		/// </summary>
		/// <param name="line">A line to test.</param>
		/// <param name="excludeOurPoint1">
		/// True to exclude the point at which the line segment and line intersect if this point
		/// is at this segment's <see cref="Point1"/>.
		/// </param>
		/// <param name="excludeOurPoint2">
		/// True to exclude the point at which the line segment and line intersect if this point
		/// is at this segment's <see cref="Point2"/>.
		/// </param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="Line"/>;
		/// false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Line line, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false)
		{
			return line.IntersectsWith(this, excludeOurPoint1, excludeOurPoint2);
		}
		bool IShapeMethods<Line>.IntersectsWith(Line line)
		{
			return IntersectsWith(line);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="Circle"/>.
		/// </summary>
		/// <param name="circle">A circle to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="Circle"/>;
		/// false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Circle circle)
		{
			return circle.IntersectsWith(this);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="Sector"/>.
		/// </summary>
		/// <param name="sector">A sector to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="Sector"/>;
		/// false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Sector sector)
		{
			return sector.IntersectsWith(this);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="Rect"/>.
		/// </summary>
		/// <param name="rect">A rectangle to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="Rect"/>;
		/// false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Rect rect)
		{
			return rect.IntersectsWith(this);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> intersects with a given <see cref="RotRect"/>.
		/// </summary>
		/// <param name="rr">A rect to test.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> intersects with the specified <see cref="RotRect"/>;
		/// false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(RotRect rr)
		{
			return rr.IntersectsWith(this);
		}

		bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D point)
		{
			return Contains(point);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> is
		/// <see href="http://en.wikipedia.org/wiki/Parallel_(geometry)">parallel</see> to
		/// another <see cref="Segment"/>.
		/// </summary>
		/// <param name="seg">A segment to test against this one.</param>
		/// <returns>
		/// True if this <see cref="Segment"/> is parallel to the other segment; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsParallelTo(Segment seg)
		{
			return Line.IsParallelTo(seg.Line);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> is
		/// <see href="http://en.wikipedia.org/wiki/Parallel_(geometry)">parallel</see> to
		/// a <see cref="Ray"/>.
		/// </summary>
		/// <param name="ray">A ray to test against this one.</param>
		/// <returns>
		/// True if this <see cref="Segment"/> is parallel to the other ray; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsParallelTo(Ray ray)
		{
			return Line.IsParallelTo(ray.Line);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> is
		/// <see href="http://en.wikipedia.org/wiki/Parallel_(geometry)">parallel</see> to
		/// a <see cref="Line"/>.
		/// </summary>
		/// <param name="line">A line to test against this one.</param>
		/// <returns>
		/// True if this <see cref="Segment"/> is parallel to the line; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsParallelTo(Line line)
		{
			return Line.IsParallelTo(line);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> coincides with another
		/// <see cref="Segment"/>.
		/// </summary>
		/// <param name="segment">A segment to test against this one.</param>
		/// <returns>
		/// True if the <see cref="Segment"/> overlaps with the other segment; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CoincidesWith(Segment segment)
		{
			return segment.Line.CoincidesWith(Line) &&
				   (Contains(segment.Point1) || Contains(segment.Point2) || segment.Contains(Point1) || segment.Contains(Point2));
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> coincides with a <see cref="Ray"/>.
		/// </summary>
		/// <param name="ray">A ray to test against this segment.</param>
		/// <returns>
		/// True if the segment coincides with the ray; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CoincidesWith(Ray ray)
		{
			return ray.CoincidesWith(this);
		}

		/// <summary>
		/// Determines whether this <see cref="Segment"/> coincides with a <see cref="Line"/>.
		/// </summary>
		/// <param name="line">A line to test against this segment.</param>
		/// <returns>
		/// True if the segment coincides with the line; false otherwise.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CoincidesWith(Line line)
		{
			return line.CoincidesWith(Line);
		}

		public IShape FindIntersection(IShape s)
		{
			return GeometryHelpers.FindIntersection(this, s);
		}

		/// <summary>
		/// Finds the <see cref="Vector2D">point</see> at which this <see cref="Segment"/>
		/// intersects with a given <see cref="Segment"/>.
		/// </summary>
		/// <param name="segment">A segment to test.</param>
		/// <param name="excludeOurPoint1">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at this segment's <see cref="Point1"/>.
		/// </param>
		/// <param name="excludeOurPoint2">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at this segment's <see cref="Point2"/>.
		/// </param>
		/// <param name="excludeTheirPoint1">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at the specified segment's <paramref name="segment.Point1">Point1</paramref>.
		/// </param>
		/// <param name="excludeTheirPoint2">
		/// True to exclude the point at which the two line segments intersect if this point
		/// is at the specified segment's <paramref name="segment.Point2">Point2</paramref>.
		/// </param>
		/// <returns>
		/// The <see cref="Vector2D">point</see> at which the <see cref="Segment"/>
		/// intersects with the segment.
		/// </returns>
		public Vector2D? FindIntersection(
			Segment segment,
			bool excludeOurPoint1 = false,
			bool excludeOurPoint2 = false,
			bool excludeTheirPoint1 = false,
			bool excludeTheirPoint2 = false)
		{
			Vector2D p0, p1, p2, p3;
			if (CompareTo(segment) <= 0)
			{
				p0 = segment.Point1;
				p1 = segment.Point2;
				p2 = Point1;
				p3 = Point2;
			}
			else
			{
				p0 = Point1;
				p1 = Point2;
				p2 = segment.Point1;
				p3 = segment.Point2;
				Util.Swap(ref excludeOurPoint1, ref excludeTheirPoint1);
				Util.Swap(ref excludeOurPoint2, ref excludeTheirPoint2);
			}

			float p0x = p0.X;
			float p1x = p1.X;
			float p2x = p2.X;
			float p3x = p3.X;

			float p0y = p0.Y;
			float p1y = p1.Y;
			float p2y = p2.Y;
			float p3y = p3.Y;

			float s1x = p1x - p0x;
			float s1y = p1y - p0y;
			float s2x = p3x - p2x;
			float s2y = p3y - p2y;

			float divisor = (-s2x * s1y + s1x * s2y);
			if (divisor == 0)
				return null;

			float s = (-s1y * (p0x - p2x) + s1x * (p0y - p2y)) / divisor;
			float t = (s2x * (p0y - p2y) - s2y * (p0x - p2x)) / divisor;

			bool anyIntersection =
				GeometryHelpers.GreaterThan(t, 0, excludeTheirPoint1) &&
				GeometryHelpers.LessThan(t, 1, excludeTheirPoint2) &&
				GeometryHelpers.GreaterThan(s, 0, excludeOurPoint1) &&
				GeometryHelpers.LessThan(s, 1, excludeOurPoint2);
			if (anyIntersection)
				return p0 + t * (p1 - p0);
			else
				return null;
		}
		IShape IShapeMethods<Segment>.FindIntersection(Segment s)
		{
			return FindIntersection(s);
		}

		/// <summary>
		/// Finds the <see cref="Vector2D">point</see> at which this <see cref="Segment"/>
		/// intersects with a given <see cref="Ray"/>.
		/// </summary>
		/// <param name="ray">A ray to test.</param>
		/// <param name="excludeOurPoint1">
		/// True to exclude the point at which the line segment and ray intersect if this point
		/// is at this segment's <see cref="Point1"/>.
		/// </param>
		/// <param name="excludeOurPoint2">
		/// True to exclude the point at which the line segment and ray intersect if this point
		/// is at this segment's <see cref="Point2"/>.
		/// </param>
		/// <param name="excludeTheirPoint1">
		/// True to exclude the point at which the line segment and ray intersect if this point
		/// is at the specified ray's <see cref="Ray.Point1"/>.
		/// </param>
		/// <returns>
		/// The <see cref="Vector2D">point</see> at which the <see cref="Segment"/>
		/// intersects with the ray.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D? FindIntersection(Ray ray,
			bool excludeOurPoint1 = false, bool excludeOurPoint2 = false, bool excludeTheirPoint1 = false)
		{
			return ray.FindIntersection(this, excludeTheirPoint1, excludeOurPoint1, excludeOurPoint2);
		}
		IShape IShapeMethods<Ray>.FindIntersection(Ray s)
		{
			return FindIntersection(s);
		}

		/// <summary>
		/// Finds the <see cref="Vector2D">point</see> at which this <see cref="Segment"/>
		/// intersects with a given <see cref="Line"/>.
		/// </summary>
		/// <param name="line">A line to test.</param>
		/// <param name="excludeOurPoint1">
		/// True to exclude the point at which the segment and line intersect if this point
		/// is at this segment's <see cref="Point1"/>.
		/// </param>
		/// <param name="excludeOurPoint2">
		/// True to exclude the point at which the segment and line intersect if this point
		/// is at this segment's <see cref="Point2"/>.
		/// </param>
		/// <returns>
		/// The <see cref="Vector2D">point</see> at which the <see cref="Segment"/>
		/// intersects with the line.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D? FindIntersection(Line line, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false)
		{
			return line.FindIntersection(this, excludeOurPoint1, excludeOurPoint2);
		}
		IShape IShapeMethods<Line>.FindIntersection(Line s)
		{
			return FindIntersection(s);
		}

		/// <summary>
		/// Finds the part of this <see cref="Segment"/> that
		/// intersects with a given <see cref="Circle"/>.
		/// </summary>
		/// <param name="circle">A circle to test.</param>
		/// <returns>
		/// The part of the <see cref="Segment"/> that intersects with the circle.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment? FindIntersection(Circle circle)
		{
			return circle.FindIntersection(this);
		}
		IShape IShapeMethods<Circle>.FindIntersection(Circle s)
		{
			return FindIntersection(s);
		}

		/// <summary>
		/// Finds the part of this <see cref="Segment"/> that
		/// intersects with a given <see cref="Rect"/>.
		/// </summary>
		/// <param name="rect">A rectangle to test.</param>
		/// <returns>
		/// The part of the <see cref="Segment"/> that intersects with the rectangle.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment? FindIntersection(Rect rect)
		{
			return rect.FindIntersection(this);
		}
		IShape IShapeMethods<Rect>.FindIntersection(Rect s)
		{
			return FindIntersection(s);
		}

		/// <summary>
		/// Finds the part of this <see cref="Segment"/> that
		/// intersects with a given <see cref="RotRect"/>.
		/// </summary>
		/// <param name="rr">A rectangle to test.</param>
		/// <returns>
		/// The part of the <see cref="Segment"/> that intersects with the rectangle.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment? FindIntersection(RotRect rr)
		{
			return rr.FindIntersection(this);
		}
		IShape IShapeMethods<RotRect>.FindIntersection(RotRect s)
		{
			return FindIntersection(s);
		}

		IShape IShapeMethods<Sector>.FindIntersection(Sector s)
		{
			throw new NotSupportedException();
		}

		IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point)
		{
			return Contains(point) ? (IShape)point : null;
		}

		public float DistanceTo(IShape s)
		{
			return GeometryHelpers.DistanceTo(this, s);
		}

		public float DistanceSquaredTo(IShape s)
		{
			return GeometryHelpers.DistanceSquaredTo(this, s);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Vector2D"/>, that is,
		/// the shortest distance from any point along the <see cref="Segment"/> to
		/// the specified point.
		/// </summary>
		/// <param name="point">A point from which to test.</param>
		/// <returns>The shortest distance between the <see cref="Segment"/> and point.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Vector2D point)
		{
			return point.DistanceTo(FindClosestPoint(point));
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Vector2D"/>, that is,
		/// the shortest distance from any point along the <see cref="Segment"/> to
		/// the specified point, squared.
		/// </summary>
		/// <param name="point">A point from which to test.</param>
		/// <returns>The shortest distance between the <see cref="Segment"/> and point, squared.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Vector2D point)
		{
			return point.DistanceSquaredTo(FindClosestPoint(point));
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to another, that is, the
		/// shortest distance from any point along this segment to
		/// any point along the specified segment.
		/// </summary>
		/// <param name="seg">A segment from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified segment.
		/// </returns>
		public float DistanceTo(Segment seg)
		{
			if (IntersectsWith(seg))
				return 0;
			return Mathx.Min(
				Mathx.Min(Point1.DistanceTo(seg), Point2.DistanceTo(seg)),
				Mathx.Min(seg.Point1.DistanceTo(this), seg.Point2.DistanceTo(this)));
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to another, that is, the
		/// shortest distance from any point along this segment to
		/// any point along the specified segment, squared.
		/// </summary>
		/// <param name="seg">A segment from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified segment, squared.
		/// </returns>
		public float DistanceSquaredTo(Segment seg)
		{
			if (IntersectsWith(seg))
				return 0;
			return Mathx.Min(
				Mathx.Min(Point1.DistanceSquaredTo(seg), Point2.DistanceSquaredTo(seg)),
				Mathx.Min(seg.Point1.DistanceSquaredTo(this), seg.Point2.DistanceSquaredTo(this)));
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Ray"/>, that is,
		/// the shortest distance from any point along this segment to
		/// any point along the specified ray.
		/// </summary>
		/// <param name="ray">A ray from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified ray.
		/// </returns>
		public float DistanceTo(Ray ray)
		{
			if (IntersectsWith(ray))
				return 0;
			return Mathx.Min(
				Mathx.Min(Point1.DistanceTo(ray), Point2.DistanceTo(ray)),
				ray.Point1.DistanceTo(this));
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Ray"/>, that is,
		/// the shortest distance from any point along this segment to
		/// any point along the specified ray, squared.
		/// </summary>
		/// <param name="ray">A ray from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified ray, squared.
		/// </returns>
		public float DistanceSquaredTo(Ray ray)
		{
			if (IntersectsWith(ray))
				return 0;
			return Mathx.Min(
				Mathx.Min(Point1.DistanceSquaredTo(ray), Point2.DistanceSquaredTo(ray)),
				ray.Point1.DistanceSquaredTo(this));
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Line"/>, that is,
		/// the shortest distance from any point along this segment to the specified line.
		/// </summary>
		/// <param name="line">A line from which to test.</param>
		/// <returns>The shortest distance between the <see cref="Segment"/> and the specified line.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Line line)
		{
			return line.DistanceTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Line"/>, that is,
		/// the shortest distance from any point along this segment to the specified line, squared.
		/// </summary>
		/// <param name="line">A line from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified line, squared.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Line line)
		{
			return line.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Circle"/>, that is,
		/// the shortest distance from any point along this segment to the specified circle.
		/// </summary>
		/// <param name="circle">A circle from which to test.</param>
		/// <returns>The shortest distance between the <see cref="Segment"/> and the specified circle.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Circle circle)
		{
			return circle.DistanceTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Circle"/>, that is,
		/// the shortest distance from any point along this segment to the specified circle, squared.
		/// </summary>
		/// <param name="circle">A circle from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified circle, squared.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Circle circle)
		{
			return circle.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Sector"/>, that is,
		/// the shortest distance from any point along this segment to the specified
		/// <see cref="Sector">sector</see>.
		/// </summary>
		/// <param name="sector">A sector from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified
		/// <see cref="Sector">sector</see>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Sector sector)
		{
			return sector.DistanceTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Sector"/>, that is,
		/// the shortest distance from any point along this segment to the specified
		/// <see cref="Sector">sector</see>, squared.
		/// </summary>
		/// <param name="sector">A sector from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the specified
		/// <see cref="Sector">sector</see>, squared.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Sector sector)
		{
			return sector.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Rect"/>,
		/// that is, the shortest distance from any point along this segment to
		/// the specified rectangle.
		/// </summary>
		/// <param name="rect">A rectangle from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the rectangle.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Rect rect)
		{
			return rect.DistanceTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="Rect"/>,
		/// that is, the shortest distance from any point along this segment to
		/// the specified rectangle, squared.
		/// </summary>
		/// <param name="rect">A rectangle from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the rectangle, squared.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Rect rect)
		{
			return rect.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="RotRect"/>,
		/// that is, the shortest distance from any point along this segment to
		/// the specified rectangle.
		/// </summary>
		/// <param name="rr">A rectangle from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the rectangle.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(RotRect rr)
		{
			return rr.DistanceTo(this);
		}

		/// <summary>
		/// Finds the distance from this <see cref="Segment"/> to a <see cref="RotRect"/>,
		/// that is, the shortest distance from any point along this segment to
		/// the specified rectangle, squared.
		/// </summary>
		/// <param name="rr">A rectangle from which to test.</param>
		/// <returns>
		/// The shortest distance between the <see cref="Segment"/> and the rectangle, squared.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(RotRect rr)
		{
			return rr.DistanceSquaredTo(this);
		}


		/// <summary>Determines whether this object is to the left of the given <i>x</i> value.</summary>
		/// <param name="x">The <i>x</i> value that may be to the right of this object.</param>
		/// <returns>True if this object is to the left of the given <i>x</i> value; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x)
		{
			return Point1.IsLeftOf(x) && Point2.IsLeftOf(x);
		}

		/// <summary>Determines whether this object is to the right of the given <i>x</i> value.</summary>
		/// <param name="x">The <i>x</i> value that may be to the left of this object.</param>
		/// <returns>True if this object is to the right of the given <i>x</i> value; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x)
		{
			return Point1.IsRightOf(x) && Point2.IsRightOf(x);
		}

		/// <summary>Determines whether this object is above the given <i>y</i> value.</summary>
		/// <param name="y">The <i>y</i> value that may be below this object.</param>
		/// <returns>True if this object is above the given <i>y</i> value; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y)
		{
			return Point1.IsAbove(y) && Point2.IsAbove(y);
		}

		/// <summary>
		/// Determines whether this object is below the given <i>y</i> value.
		/// </summary>
		/// <param name="y">The <i>y</i> value that may be above this object.</param>
		/// <returns>True if this object is below the given <i>y</i> value; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y)
		{
			return Point1.IsBelow(y) && Point2.IsBelow(y);
		}

		/// <summary>
		/// Finds the point along this <see cref="Segment"/> that is closest to
		/// the specified point.
		/// </summary>
		/// <param name="point">A point.</param>
		/// <returns>
		/// The point along this <see cref="Segment"/> that is closest to the specified point.
		/// </returns>
		public Vector2D FindClosestPoint(Vector2D point)
		{
			Vector2D v = Point1, w = Point2, p = point;

			float vx = v.X;
			float wx = w.X;
			float px = p.X;

			float vy = v.Y;
			float wy = w.Y;
			float py = p.Y;

			float dot = (px - vx) * (wx - vx) + (py - vy) * (wy - vy);
			float lenSquared = (w - v).MagnitudeSquared;

			if (lenSquared == 0)
				return v;

			float t = dot / lenSquared;
			if (t <= 0)
				return v;
			else if (t >= 1)
				return w;
			else
				return v + t * (w - v);
		}

		/// <summary>
		/// Finds all cells pierced by this <see cref="Segment"/> in space using a callback.
		/// </summary>
		/// <remarks>
		/// Note that points exactly on the border between two cells
		/// are <b><u>not</u></b> considered pierced by this method.
		/// </remarks>
		/// <example><code>segment.Raytrace((IntVector2D cell, ref bool stop) => {
		///    cells.Add(cell);
		/// });</code></example>
		/// <param name="callbackPerCell">
		/// A <see cref="RaytraceCallback"/> to invoke for each cell in the ray.
		/// </param>
		public void Raytrace(RaytraceCallback callbackPerCell)
		{
			if (callbackPerCell == null)
				throw new ArgumentNullException(nameof(callbackPerCell));

			float deltaX = Mathx.Abs(Point2.X - Point1.X);
			float deltaY = Mathx.Abs(Point2.Y - Point1.Y);
			int x = (int)Mathx.Floor(Point1.X);
			int y = (int)Mathx.Floor(Point1.Y);

			int n = 1;
			int x_inc;
			int y_inc;
			float error;

			if (deltaX == 0)
			{
				x_inc = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				x_inc = 1;
				n += (int)Mathx.Floor(Point2.X) - x;
				error = (Mathx.Floor(Point1.X) + 1 - Point1.X) * deltaY;
			}
			else
			{
				x_inc = -1;
				n += x - (int)Mathx.Floor(Point2.X);
				error = (Point1.X - Mathx.Floor(Point1.X)) * deltaY;
			}

			if (deltaY == 0)
			{
				y_inc = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				y_inc = 1;
				n += (int)Mathx.Floor(Point2.Y) - y;
				error -= (Mathx.Floor(Point1.Y) + 1 - Point1.Y) * deltaX;
			}
			else
			{
				y_inc = -1;
				n += y - (int)Mathx.Floor(Point2.Y);
				error -= (Point1.Y - Mathx.Floor(Point1.Y)) * deltaX;
			}

			for (; n > 0; --n)
			{
				bool stop = false;
				callbackPerCell(new IntVector2D(x, y), ref stop);
				if (stop)
					return;

				if (error > 0)
				{
					y += y_inc;
					error -= deltaX;
				}
				else
				{
					x += x_inc;
					error += deltaY;
				}
			}
		}

		/// <summary>
		/// Finds all cells pierced by this <see cref="Segment"/> in space.
		/// </summary>
		/// <remarks>
		/// Note that points exactly on the border between two cells
		/// are <b><u>not</u></b> considered pierced by this method.
		/// </remarks>
		/// <param name="cells">
		/// A list to which to add all of the cells pierced by this <see cref="Segment"/>.
		/// </param>
		public void Raytrace(List<IntVector2D> cells)
		{
			if (cells == null)
				throw new ArgumentNullException(nameof(cells));

			float deltaX = Mathx.Abs(Point2.X - Point1.X);
			float deltaY = Mathx.Abs(Point2.Y - Point1.Y);
			int x = (int)Mathx.Floor(Point1.X);
			int y = (int)Mathx.Floor(Point1.Y);

			int n = 1;
			int x_inc;
			int y_inc;
			float error;

			if (deltaX == 0)
			{
				x_inc = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				x_inc = 1;
				n += (int)Mathx.Floor(Point2.X) - x;
				error = (Mathx.Floor(Point1.X) + 1 - Point1.X) * deltaY;
			}
			else
			{
				x_inc = -1;
				n += x - (int)Mathx.Floor(Point2.X);
				error = (Point1.X - Mathx.Floor(Point1.X)) * deltaY;
			}

			if (deltaY == 0)
			{
				y_inc = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				y_inc = 1;
				n += (int)Mathx.Floor(Point2.Y) - y;
				error -= (Mathx.Floor(Point1.Y) + 1 - Point1.Y) * deltaX;
			}
			else
			{
				y_inc = -1;
				n += y - (int)Mathx.Floor(Point2.Y);
				error -= (Point1.Y - Mathx.Floor(Point1.Y)) * deltaX;
			}

			for (; n > 0; --n)
			{
				cells.Add(new IntVector2D(x, y));

				if (error > 0)
				{
					y += y_inc;
					error -= deltaX;
				}
				else
				{
					x += x_inc;
					error += deltaY;
				}
			}
		}

		/// <summary>
		/// Lazily returns all cells pierced by this <see cref="Segment"/> in space.
		/// </summary>
		/// <remarks>
		/// Note that points exactly on the border between two cells
		/// are <b><u>not</u></b> considered pierced by this method.
		/// </remarks>
		public IEnumerable<IntVector2D> Raytrace()
		{
			var deltaX = Mathx.Abs(Point2.X - Point1.X);
			var deltaY = Mathx.Abs(Point2.Y - Point1.Y);
			var x = (int)Mathx.Floor(Point1.X);
			var y = (int)Mathx.Floor(Point1.Y);

			int n = 1;
			int x_inc;
			int y_inc;
			float error;

			if (deltaX == 0)
			{
				x_inc = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				x_inc = 1;
				n += (int)Mathx.Floor(Point2.X) - x;
				error = (Mathx.Floor(Point1.X) + 1 - Point1.X) * deltaY;
			}
			else
			{
				x_inc = -1;
				n += x - (int)Mathx.Floor(Point2.X);
				error = (Point1.X - Mathx.Floor(Point1.X)) * deltaY;
			}

			if (deltaY == 0)
			{
				y_inc = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				y_inc = 1;
				n += (int)Mathx.Floor(Point2.Y) - y;
				error -= (Mathx.Floor(Point1.Y) + 1 - Point1.Y) * deltaX;
			}
			else
			{
				y_inc = -1;
				n += y - (int)Mathx.Floor(Point2.Y);
				error -= (Point1.Y - Mathx.Floor(Point1.Y)) * deltaX;
			}

			for (; n > 0; --n)
			{
				yield return new IntVector2D(x, y);

				if (error > 0)
				{
					y += y_inc;
					error -= deltaX;
				}
				else
				{
					x += x_inc;
					error += deltaY;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("{{Point1={0}, Point2={1}}}", Point1, Point2);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Segment"/>.
		/// </summary>
		/// <param name="format">The format string.</param>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Segment"/>.</returns>
		public string ToString(string format)
		{
			return
				"{Point1=" + Point1.ToString(format) +
				", Point2=" + Point2.ToString(format) + "}";
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Segment"/>.
		/// </summary>
		/// <param name="provider">Format provider.</param>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Segment"/>.</returns>
		public string ToString(System.IFormatProvider provider)
		{
			return
				"{Point1=" + Point1.ToString(provider) +
				", Point2=" + Point2.ToString(provider) + "}";
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Segment"/>.
		/// </summary>
		/// <param name="format">The format string.</param>
		/// <param name="provider">Format provider.</param>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Segment"/>.</returns>
		public string ToString(string format, IFormatProvider provider)
		{
			return
				"{Point1=" + Point1.ToString(format, provider) +
				", Point2=" + Point2.ToString(format, provider) + "}";
		}

		/// <summary>
		/// Returns a new <see cref="Segment"/> that is smoothly interpolated between the
		/// <paramref name="from"/> and <paramref name="to"/> segments by an amount specified by
		/// the <paramref name="t"/> parameter.
		/// </summary>
		/// <param name="from">The first <see cref="Segment"/>.</param>
		/// <param name="to">The second <see cref="Segment"/>.</param>
		/// <param name="t">The interpolation value between the one <see cref="Segment"/> and
		/// the other.</param>
		/// <returns>A new <see cref="Segment"/> consisting of the interpolated values.</returns>
		public static Segment Lerp(Segment from, Segment to, float t)
		{
			Vector2D origFrom = from.Point2 - from.Point1, origTo = to.Point2 - to.Point1;
			if (origFrom.Dot(origTo) < 0)
			{
				return new Segment(
					Vector2D.Lerp(from.Point1, to.Point2, t),
					Vector2D.Lerp(from.Point2, to.Point1, t));
			}
			return new Segment(
				Vector2D.Lerp(from.Point1, to.Point1, t),
				Vector2D.Lerp(from.Point2, to.Point2, t));
		}

		/// <summary>
		/// Returns a new <see cref="Segment"/> that is smoothly interpolated between the
		/// <paramref name="from"/> and <paramref name="to"/> segments by an amount specified by
		/// the <paramref name="t"/> parameter with an ease-in function.
		/// </summary>
		/// <param name="from">The first <see cref="Segment"/>.</param>
		/// <param name="to">The second <see cref="Segment"/>.</param>
		/// <param name="t">The interpolation value between the one <see cref="Segment"/> and
		/// the other.</param>
		/// <returns>A new <see cref="Segment"/> consisting of the interpolated values.</returns>
		public static Segment EaseIn(Segment from, Segment to, float t)
		{
			Vector2D origFrom = from.Point2 - from.Point1, origTo = to.Point2 - to.Point1;
			if (origFrom.Dot(origTo) < 0)
			{
				return new Segment(
					Vector2D.EaseIn(from.Point1, to.Point2, t),
					Vector2D.EaseIn(from.Point2, to.Point1, t));
			}
			return new Segment(
				Vector2D.EaseIn(from.Point1, to.Point1, t),
				Vector2D.EaseIn(from.Point2, to.Point2, t));
		}

		/// <summary>
		/// Returns a new <see cref="Segment"/> that is smoothly interpolated between the
		/// <paramref name="from"/> and <paramref name="to"/> segments by an amount specified by
		/// the <paramref name="t"/> parameter with an ease-out function.
		/// </summary>
		/// <param name="from">The first <see cref="Segment"/>.</param>
		/// <param name="to">The second <see cref="Segment"/>.</param>
		/// <param name="t">The interpolation value between the one <see cref="Segment"/> and
		/// the other.</param>
		/// <returns>A new <see cref="Segment"/> consisting of the interpolated values.</returns>
		public static Segment EaseOut(Segment from, Segment to, float t)
		{
			Vector2D origFrom = from.Point2 - from.Point1, origTo = to.Point2 - to.Point1;
			if (origFrom.Dot(origTo) < 0)
			{
				return new Segment(
					Vector2D.EaseOut(from.Point1, to.Point2, t),
					Vector2D.EaseOut(from.Point2, to.Point1, t));
			}
			return new Segment(
				Vector2D.EaseOut(from.Point1, to.Point1, t),
				Vector2D.EaseOut(from.Point2, to.Point2, t));
		}

		/// <summary>
		/// Returns a new <see cref="Segment"/> that is smoothly interpolated between the
		/// <paramref name="from"/> and <paramref name="to"/> segments by an amount specified by
		/// the <paramref name="t"/> parameter with an ease-in/ease-out function.
		/// </summary>
		/// <param name="from">The first <see cref="Segment"/>.</param>
		/// <param name="to">The second <see cref="Segment"/>.</param>
		/// <param name="t">The interpolation value between the one <see cref="Segment"/> and
		/// the other.</param>
		/// <returns>A new <see cref="Segment"/> consisting of the interpolated values.</returns>
		public static Segment EaseInOut(Segment from, Segment to, float t)
		{
			Vector2D origFrom = from.Point2 - from.Point1, origTo = to.Point2 - to.Point1;
			if (origFrom.Dot(origTo) < 0)
			{
				return new Segment(
					Vector2D.EaseInOut(from.Point1, to.Point2, t),
					Vector2D.EaseInOut(from.Point2, to.Point1, t));
			}
			return new Segment(
				Vector2D.EaseInOut(from.Point1, to.Point1, t),
				Vector2D.EaseInOut(from.Point2, to.Point2, t));
		}

		#endregion

		#region Operators

		/// <summary>
		/// Tests if two <see cref="Segment"/> objects are equal.
		/// </summary>
		/// <param name="ls1">The first <see cref="Segment"/> object.</param>
		/// <param name="ls2">The second <see cref="Segment"/> object.</param>
		/// <returns>True if the two <see cref="Segment"/> objects are equal; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Segment ls1, Segment ls2)
		{
			return ls1.Point1 == ls2.Point1 && ls1.Point2 == ls2.Point2;
		}

		/// <summary>
		/// Tests if two <see cref="Segment"/> objects are not equal.
		/// </summary>
		/// <param name="ls1">The first <see cref="Segment"/> object.</param>
		/// <param name="ls2">The second <see cref="Segment"/> object.</param>
		/// <returns>True if the two <see cref="Segment"/> objects are not equal; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Segment ls1, Segment ls2)
		{
			return ls1.Point1 != ls2.Point1 || ls1.Point2 != ls2.Point2;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator (Vector2D point1, Vector2D point2)(Segment segment)
		{
			return (segment.Point1, segment.Point2);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Segment((Vector2D point1, Vector2D point2) tuple)
		{
			return new Segment(tuple.point1, tuple.point2);
		}

		#endregion
	}
}
