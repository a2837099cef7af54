/*
 * Segment is a 2D line segment value type made of the two endpoints Point1 and Point2, and every
 * member reads only those two points. It derives measurements and bounding shapes from them, and
 * its transforms return new segments. Equality and hashing ignore endpoint order, but ordering by
 * CompareTo does not. Containment, intersection and distance tests against other shapes are either
 * computed here or passed to the other shape's method, with the endpoint-exclusion flags reordered
 * to that shape's point of view. It also walks the unit grid cells the segment crosses and
 * interpolates between two segments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	using Halfling.Serialization;

	[ReflectiveSerializable(Explicit = true)]
	public partial struct Segment : IComparable, IShape
	{
		#region Properties

		/// <summary>
		/// Builds a fresh infinite line through both endpoints on every read; the point
		/// containment, parallel and coincidence tests all rely on it.
		/// </summary>
		public Line Line
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Line(Point1, Point2); }
		}
		public float Length
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Point1.DistanceTo(Point2); }
		}
		/// <summary>
		/// Squared length skips the square root, and Contains(Vector2D) compares squared endpoint
		/// distances against it.
		/// </summary>
		public float LengthSquared
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Point1.DistanceSquaredTo(Point2); }
		}

		/// <summary>
		/// False only when both endpoints are exactly equal, as for Zero; the comparison uses no
		/// tolerance.
		/// </summary>
		public bool IsValid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Point1 != Point2; }
		}
		/// <summary>
		/// Exact float comparison of X, so a zero-length segment is both vertical and horizontal.
		/// </summary>
		public bool IsVertical
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Point1.X == Point2.X; }
		}
		public bool IsHorizontal
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Point1.Y == Point2.Y; }
		}

		/// <summary>
		/// Midpoint of the endpoints; BoundingCircle centres on it.
		/// </summary>
		public Vector2D Center
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return (Point1 + Point2) / 2f; }
		}
		/// <summary>
		/// Sorts each axis so that Left &lt;= Right and Top &lt;= Bottom whatever the endpoint
		/// order, with Top taken as the smaller Y. For example, (3,1)-(1,4) gives Left 1, Right 3,
		/// Top 1, Bottom 4.
		/// </summary>
		public Rect BoundingRect
		{
			get
			{
				Rect r = default(Rect);

				if (Point1.X <= Point2.X)
				{
					r.Left = Point1.X;
					r.Right = Point2.X;
				}
				else
				{
					r.Left = Point2.X;
					r.Right = Point1.X;
				}

				if (Point1.Y <= Point2.Y)
				{
					r.Top = Point1.Y;
					r.Bottom = Point2.Y;
				}
				else
				{
					r.Top = Point2.Y;
					r.Bottom = Point1.Y;
				}

				return r;
			}
		}
		/// <summary>
		/// Radius is half the length, so both endpoints lie exactly on the circle.
		/// </summary>
		public Circle BoundingCircle
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Circle(Center, Length / 2f); }
		}

		#endregion


		#region Construction

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment(Vector2D point1, Vector2D point2)
		{
			this.Point1 = point1;
			this.Point2 = point2;
		}

		#endregion


		#region Equals and GetHashCode

		/// <summary>
		/// Any object that is not a Segment, null included, compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return (obj is Segment) && Equals((Segment)obj);
		}
		/// <summary>
		/// Direction does not matter: (0,0)-(1,1) equals (1,1)-(0,0).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Segment seg)
		{
			return (Point1 == seg.Point1 && Point2 == seg.Point2) ||
					(Point1 == seg.Point2 && Point2 == seg.Point1);
		}

		/// <summary>
		/// The cast throws for an argument that is not a Segment.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Segment)obj);
		}
		/// <summary>
		/// Orders by Point1, then Point2, so it depends on endpoint order; two segments that are
		/// equal under Equals can still compare nonzero when their endpoints are swapped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int CompareTo(Segment seg)
		{
			int c = Point1.CompareTo(seg.Point1);
			if (c == 0)
			{
				c = Point2.CompareTo(seg.Point2);
			}
			return c;
		}

		/// <summary>
		/// XOR of the endpoint hashes is symmetric, so swapped endpoints hash the same, which keeps
		/// the hash consistent with the order-free Equals.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + (Point1.GetHashCode() ^ Point2.GetHashCode());
			return hash;
		}

		#endregion


		#region Transform

		/// <summary>
		/// Rotates each endpoint about the given point; this segment is left unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment RotateAround(Vector2D point, float radians)
		{
			return new Segment(
				Point1.RotateAround(point, radians),
				Point2.RotateAround(point, radians));
		}
		IShape I2DShape.RotateAround(Vector2D point, float radians)
		{
			return RotateAround(point, radians);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment RotateAroundOrigin(float radians)
		{
			return new Segment(
				Point1.RotateAroundOrigin(radians),
				Point2.RotateAroundOrigin(radians));
		}
		IShape I2DShape.RotateAroundOrigin(float radians)
		{
			return RotateAroundOrigin(radians);
		}

		#endregion


		#region Contains

		public bool Contains(IShape s)
		{
			return GeometryHelpers.Contains(this, s);
		}

		/// <summary>
		/// A point on the infinite line lies within the segment only if it is no farther than the
		/// length from both ends. For (0,0)-(2,0) with length squared 4, the point (3,0) is 9 from
		/// Point1 and is rejected, while (1,0) is 1 from each end and is accepted.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vector2D point)
		{
			var l = LengthSquared;
			return Line.Contains(point) &&
					Point1.DistanceSquaredTo(point) <= l &&
					Point2.DistanceSquaredTo(point) <= l;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Segment seg)
		{
			return Contains(seg.Point1) && Contains(seg.Point2);
		}
		/// <summary>
		/// Only a zero-radius circle can fit, and it is then tested as its centre point.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Circle circle)
		{
			return (circle.Radius == 0f) && Contains(circle.Center);
		}
		/// <summary>
		/// Only a degenerate rectangle can fit inside a segment: a zero-height one on a horizontal
		/// segment, a zero-width one on a vertical segment, or a single point on a diagonal one.
		/// </summary>
		public bool Contains(Rect rect)
		{
			// Tested first, so a zero-length segment always takes this branch.
			if (IsHorizontal)
			{
				if (rect.Height != 0f || rect.Y != Point1.Y)
				{
					return false;
				}
				else if (Point1.X < Point2.X)
				{
					// Endpoints are sorted here because the segment may run right to left.
					return (rect.Left >= Point1.X && rect.Right <= Point2.X);
				}
				else
				{
					return (rect.Left >= Point2.X && rect.Right <= Point1.X);
				}
			}
			else if (IsVertical)
			{
				if (rect.Width != 0f || rect.X != Point1.X)
				{
					return false;
				}
				else if (Point1.Y < Point2.Y)
				{
					return (rect.Top >= Point1.Y && rect.Bottom <= Point2.Y);
				}
				else
				{
					return (rect.Top >= Point2.Y && rect.Bottom <= Point1.Y);
				}
			}
			else
			{
				// For a diagonal segment the rectangle must collapse to one point, its Location,
				// lying on the segment.
				return (rect.Width == 0f && rect.Height == 0f && Contains(rect.Location));
			}
		}
		/// <summary>
		/// An unrotated rectangle goes straight to the axis-aligned test. Otherwise the segment is
		/// turned the opposite way about the rectangle's Location, which puts both in the
		/// rectangle's own unrotated frame.
		/// </summary>
		public bool Contains(RotRect rr)
		{
			if (rr.Rotation == Direction.Zero)
			{
				return Contains(rr.Rect);
			}
			else
			{
				var rotatedSeg = RotateAround(rr.Location, -(float)rr.Rotation);
				return rotatedSeg.Contains(rr.Rect);
			}
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Sector sector)
		{
			return (sector.Circle.Radius == 0f) && Contains(sector.Circle.Center);
		}

		/// <summary>
		/// A finite segment can never contain an unbounded line or ray.
		/// </summary>
		bool IShapeMethods<Line>.Contains(Line line)
		{
			return false;
		}
		bool IShapeMethods<Ray>.Contains(Ray ray)
		{
			return false;
		}

		bool IShapeMethods<IShape>.ContainedBy(IShape s)
		{
			return GeometryHelpers.ContainedBy(this, s);
		}
		bool IShapeMethods<Circle>.ContainedBy(Circle circle)
		{
			return circle.Contains(this);
		}
		bool IShapeMethods<Line>.ContainedBy(Line line)
		{
			return line.Contains(this);
		}
		bool IShapeMethods<Ray>.ContainedBy(Ray ray)
		{
			return ray.Contains(this);
		}
		bool IShapeMethods<Rect>.ContainedBy(Rect rect)
		{
			return rect.Contains(this);
		}
		bool IShapeMethods<RotRect>.ContainedBy(RotRect rr)
		{
			return rr.Contains(this);
		}
		bool IShapeMethods<Sector>.ContainedBy(Sector sector)
		{
			return sector.Contains(this);
		}
		bool IShapeMethods<Segment>.ContainedBy(Segment segment)
		{
			return segment.Contains(this);
		}
		/// <summary>
		/// Only a zero-length segment whose endpoints both equal the point is contained by that
		/// point.
		/// </summary>
		bool IShapeMethods<Vector2D>.ContainedBy(Vector2D point)
		{
			return (point == Point1 && point == Point2);
		}

		#endregion


		#region IntersectsWith

		public bool IntersectsWith(IShape s)
		{
			return GeometryHelpers.IntersectsWith(this, s);
		}

		/// <summary>
		/// Intersection is found by solving for the parameter along each segment, with a as the
		/// other segment and b as this one. The point counts as a hit when both parameters fall in
		/// [0,1]. Each exclude flag drops the matching endpoint from that range.
		/// </summary>
		public bool IntersectsWith(Segment segment, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false,
			bool excludeTheirPoint1 = false, bool excludeTheirPoint2 = false)
		{
			var aPoint1 = segment.Point1;
			var aPoint2 = segment.Point2;
			var bPoint1 = Point1;
			var bPoint2 = Point2;

			var aPoint1X = aPoint1.X;
			var aPoint2X = aPoint2.X;
			var bPoint1X = bPoint1.X;
			var bPoint2X = bPoint2.X;
			var aPoint1Y = aPoint1.Y;
			var aPoint2Y = aPoint2.Y;
			var bPoint1Y = bPoint1.Y;
			var bPoint2Y = bPoint2.Y;

			// Cross product of the two directions; it is zero when the segments are parallel or
			// collinear.
			var d = ((bPoint2Y - bPoint1Y) * (aPoint2X - aPoint1X)) -
					((bPoint2X - bPoint1X) * (aPoint2Y - aPoint1Y));

			// Parallel and collinear pairs report false here even when they overlap; CoincidesWith
			// covers overlap along the same line.
			if (d == 0f)
			{
				return false;
			}

			var avbX = (bPoint2X - bPoint1X) * (aPoint1Y - bPoint1Y) -
						(bPoint2Y - bPoint1Y) * (aPoint1X - bPoint1X);
			var bvaX = (aPoint2X - aPoint1X) * (aPoint1Y - bPoint1Y) -
						(aPoint2Y - aPoint1Y) * (aPoint1X - bPoint1X);

			// avbQ is the position along the other segment and bvaQ the position along this one.
			// For this (0,0)-(2,0) against (1,-1)-(1,1), d is -4 and both numerators are -2, so
			// both parameters are 0.5, the shared midpoint.
			var avbQ = avbX / d;
			var bvaQ = bvaX / d;
			// avbQ at 0 and 1 corresponds to their Point1 and Point2, and bvaQ at 0 and 1 to our
			// Point1 and Point2, which is why each flag goes to the bound test shown.
			return (GeometryHelpers.GreaterThan(avbQ, 0f, excludeTheirPoint1) &&
					GeometryHelpers.LessThan(avbQ, 1f, excludeTheirPoint2) &&
					GeometryHelpers.GreaterThan(bvaQ, 0f, excludeOurPoint1) &&
					GeometryHelpers.LessThan(bvaQ, 1f, excludeOurPoint2));
		}
		bool IShapeMethods<Segment>.IntersectsWith(Segment segment)
		{
			return IntersectsWith(segment);
		}

		/// <summary>
		/// Passed to the ray's method, so the flags are reordered: the ray's own point comes first,
		/// then this segment's two endpoints.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Ray ray, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false,
			bool excludeTheirPoint1 = false)
		{
			return ray.IntersectsWith(this, excludeTheirPoint1, excludeOurPoint1, excludeOurPoint2);
		}
		bool IShapeMethods<Ray>.IntersectsWith(Ray ray)
		{
			return IntersectsWith(ray);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Line line, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false)
		{
			return line.IntersectsWith(this, excludeOurPoint1, excludeOurPoint2);
		}
		bool IShapeMethods<Line>.IntersectsWith(Line line)
		{
			return IntersectsWith(line);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Circle circle)
		{
			return circle.IntersectsWith(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Sector sector)
		{
			return sector.IntersectsWith(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Rect rect)
		{
			return rect.IntersectsWith(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(RotRect rr)
		{
			return rr.IntersectsWith(this);
		}
		/// <summary>
		/// A segment meets a point exactly when it contains that point.
		/// </summary>
		bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D point)
		{
			return Contains(point);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsParallelTo(Segment seg)
		{
			return Line.IsParallelTo(seg.Line);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsParallelTo(Ray ray)
		{
			return Line.IsParallelTo(ray.Line);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsParallelTo(Line line)
		{
			return Line.IsParallelTo(line);
		}

		/// <summary>
		/// The segments must lie on the same line and overlap, which is checked by finding any
		/// endpoint of either segment inside the other.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CoincidesWith(Segment segment)
		{
			return (segment.Line.CoincidesWith(Line) && (Contains(segment.Point1) || Contains(segment.Point2) ||
					segment.Contains(Point1) || segment.Contains(Point2)));
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CoincidesWith(Ray ray)
		{
			return ray.CoincidesWith(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CoincidesWith(Line line)
		{
			return line.CoincidesWith(Line);
		}

		#endregion


		#region FindIntersection

		public IShape FindIntersection(IShape s)
		{
			return GeometryHelpers.FindIntersection(this, s);
		}

		/// <summary>
		/// Same parameter solution as IntersectsWith(Segment), but it returns the meeting point, or
		/// null when the segments are parallel or the parameters fall outside range.
		/// </summary>
		public Vector2D? FindIntersection(Segment segment, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false,
			bool excludeTheirPoint1 = false, bool excludeTheirPoint2 = false)
		{
			Vector2D leftPoint1, rightPoint1, leftPoint2, rightPoint2;
			// Fixes which segment plays a and which plays b by their ordering, so
			// a.FindIntersection(b) and b.FindIntersection(a) run the same float arithmetic on the
			// same operands.
			if (CompareTo(segment) <= 0)
			{
				leftPoint1 = segment.Point1;
				rightPoint1 = segment.Point2;

				leftPoint2 = Point1;
				rightPoint2 = Point2;
			}
			else
			{
				leftPoint1 = Point1;
				rightPoint1 = Point2;

				leftPoint2 = segment.Point1;
				rightPoint2 = segment.Point2;

				// When this segment becomes a, the our and their flags are swapped so that each
				// still applies to the endpoint it names.
				Util.Swap(ref excludeOurPoint1, ref excludeTheirPoint1);
				Util.Swap(ref excludeOurPoint2, ref excludeTheirPoint2);
			}

			var aPoint1X = leftPoint1.X;
			var aPoint2X = rightPoint1.X;
			var bPoint1X = leftPoint2.X;
			var bPoint2X = rightPoint2.X;
			var aPoint1Y = leftPoint1.Y;
			var aPoint2Y = rightPoint1.Y;
			var bPoint1Y = leftPoint2.Y;
			var bPoint2Y = rightPoint2.Y;

			var d = ((bPoint2Y - bPoint1Y) * (aPoint2X - aPoint1X)) -
					((bPoint2X - bPoint1X) * (aPoint2Y - aPoint1Y));

			if (d == 0f)
			{
				return null;
			}

			var bvaX = ((aPoint2X - aPoint1X) * (aPoint1Y - bPoint1Y)) -
						((aPoint2Y - aPoint1Y) * (aPoint1X - bPoint1X));
			
			var bvaQ = bvaX / d;

			var avbQ = (((bPoint2X - bPoint1X) * (aPoint1Y - bPoint1Y)) -
						((bPoint2Y - bPoint1Y) * (aPoint1X - bPoint1X))) / d;

			if (GeometryHelpers.GreaterThan(avbQ, 0f, excludeTheirPoint1) &&
					GeometryHelpers.LessThan(avbQ, 1f, excludeTheirPoint2) &&
					GeometryHelpers.GreaterThan(bvaQ, 0f, excludeOurPoint1) &&
					GeometryHelpers.LessThan(bvaQ, 1f, excludeOurPoint2))
			{
				// The point is rebuilt along segment a using its own parameter avbQ.
				return leftPoint1 + avbQ * (rightPoint1 - leftPoint1);
			}
			return null;
		}
		IShape IShapeMethods<Segment>.FindIntersection(Segment s)
		{
			return FindIntersection(s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D? FindIntersection(Ray ray, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false,
			bool excludeTheirPoint1 = false)
		{
			return ray.FindIntersection(this, excludeTheirPoint1, excludeOurPoint1, excludeOurPoint2);
		}
		IShape IShapeMethods<Ray>.FindIntersection(Ray s)
		{
			return FindIntersection(s);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D? FindIntersection(Line line, bool excludeOurPoint1 = false, bool excludeOurPoint2 = false)
		{
			return line.FindIntersection(this, excludeOurPoint1, excludeOurPoint2);
		}
		IShape IShapeMethods<Line>.FindIntersection(Line s)
		{
			return FindIntersection(s);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment? FindIntersection(Circle circle)
		{
			return circle.FindIntersection(this);
		}
		IShape IShapeMethods<Circle>.FindIntersection(Circle s)
		{
			return FindIntersection(s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment? FindIntersection(Rect rect)
		{
			return rect.FindIntersection(this);
		}
		IShape IShapeMethods<Rect>.FindIntersection(Rect s)
		{
			return FindIntersection(s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment? FindIntersection(RotRect rr)
		{
			return rr.FindIntersection(this);
		}
		IShape IShapeMethods<RotRect>.FindIntersection(RotRect s)
		{
			return FindIntersection(s);
		}

		/// <summary>
		/// Returns the point itself, as an IShape, when the segment contains it, and null
		/// otherwise.
		/// </summary>
		IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point)
		{
			if (!Contains(point))
			{
				return null;
			}
			else
			{
				return point;
			}
		}

		#endregion


		#region DistanceTo

		public float DistanceTo(IShape s)
		{
			return GeometryHelpers.DistanceTo(this, s);
		}
		public float DistanceSquaredTo(IShape s)
		{
			return GeometryHelpers.DistanceSquaredTo(this, s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Vector2D point)
		{
			return point.DistanceTo(FindClosestPoint(point));
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Vector2D point)
		{
			return point.DistanceSquaredTo(FindClosestPoint(point));
		}
		/// <summary>
		/// Segments that do not intersect are closest at an endpoint of one of them, so the minimum
		/// of the four endpoint-to-segment distances is the answer.
		/// </summary>
		public float DistanceTo(Segment seg)
		{
			if (IntersectsWith(seg))
			{
				return 0f;
			}
			else
			{
				return Math.Min(Math.Min(Point1.DistanceTo(seg), Point2.DistanceTo(seg)),
							Math.Min(seg.Point1.DistanceTo(this), seg.Point2.DistanceTo(this)));
			}
		}
		public float DistanceSquaredTo(Segment seg)
		{
			if (IntersectsWith(seg))
			{
				return 0f;
			}
			else
			{
				return Math.Min(Math.Min(Point1.DistanceSquaredTo(seg), Point2.DistanceSquaredTo(seg)),
							Math.Min(seg.Point1.DistanceSquaredTo(this), seg.Point2.DistanceSquaredTo(this)));
			}
		}
		/// <summary>
		/// A ray has only one endpoint, so three candidate distances are compared instead of four.
		/// </summary>
		public float DistanceTo(Ray ray)
		{
			if (IntersectsWith(ray))
			{
				return 0f;
			}
			else
			{
				return Math.Min(Math.Min(Point1.DistanceTo(ray), Point2.DistanceTo(ray)),
							ray.Point1.DistanceTo(this));
			}
		}
		public float DistanceSquaredTo(Ray ray)
		{
			if (IntersectsWith(ray))
			{
				return 0f;
			}
			else
			{
				return Math.Min(Math.Min(Point1.DistanceSquaredTo(ray), Point2.DistanceSquaredTo(ray)),
							ray.Point1.DistanceSquaredTo(this));
			}
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Line line)
		{
			return line.DistanceTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Line line)
		{
			return line.DistanceSquaredTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Circle circle)
		{
			return circle.DistanceTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Circle circle)
		{
			return circle.DistanceSquaredTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Sector sector)
		{
			return sector.DistanceTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Sector sector)
		{
			return sector.DistanceSquaredTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Rect rect)
		{
			return rect.DistanceTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Rect rect)
		{
			return rect.DistanceSquaredTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(RotRect rr)
		{
			return rr.DistanceTo(this);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(RotRect rr)
		{
			return rr.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Both endpoints must pass, which places the whole segment on that side.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x)
		{
			return Point1.IsLeftOf(x) && Point2.IsLeftOf(x);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x)
		{
			return Point1.IsRightOf(x) && Point2.IsRightOf(x);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y)
		{
			return Point1.IsAbove(y) && Point2.IsAbove(y);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y)
		{
			return Point1.IsBelow(y) && Point2.IsBelow(y);
		}

		/// <summary>
		/// Projects the point onto the segment's direction and clamps the result to the endpoints.
		/// </summary>
		public Vector2D FindClosestPoint(Vector2D point)
		{
			var p1 = Point1;
			var p2 = Point2;
			var p = point;

			var p1x = p1.X;
			var p2x = p2.X;
			var px = p.X;
			var p1y = p1.Y;
			var p2y = p2.Y;
			var py = p.Y;

			// The dot product divided by the squared length gives the projection parameter. For
			// (0,0)-(4,0) and the point (1,3), dot is 4 and magSqr is 16, so distQ is 0.25 and the
			// result is (1,0).
			var dot = ((px - p1x) * (p2x - p1x)) + ((py - p1y) * (p2y - p1y));
			var magSqr = (Point2 - Point1).MagnitudeSquared;
			// A zero-length segment would divide by zero here, so Point1 is returned instead.
			if (magSqr == 0f)
			{
				return p1;
			}

			var distQ = dot / magSqr;

			// Parameters before the start or past the end snap to the nearer endpoint.
			if (distQ <= 0f)
			{
				return p1;
			}
			else if (distQ >= 1f)
			{
				return p2;
			}
			else
			{
				return p1 + distQ * (p2 - p1);
			}
		}

		#endregion


		#region Raytrace

		/// <summary>
		/// Visits each unit grid cell the segment passes through, in order from Point1's cell. The
		/// callback can set shouldStop to end the walk early. A null callback throws before any
		/// cell is visited.
		/// </summary>
		public void Raytrace(RaytraceCallback callbackPerCell)
		{
			if (callbackPerCell == null)
			{
				throw new ArgumentNullException(nameof(callbackPerCell));
			}

			var dx = Math.Abs(Point2.X - Point1.X);
			var dy = Math.Abs(Point2.Y - Point1.Y);

			// Floor before the int cast sends negative coordinates to the lower cell, so -0.5 maps
			// to cell -1 rather than 0.
			var x = (int)Math.Floor(Point1.X);
			var y = (int)Math.Floor(Point1.Y);

			var numCells = 1;   // Starting cell is already counted
			int xDir;               // Which direction are we heading in on the X Axis?
			int yDir;               // Which direction are we heading in on the Y Axis?
			float error;
			// With no X movement, error is infinite, so every step is taken in Y.
			if (dx == 0)
			{
				xDir = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				xDir = 1;
				// Each grid line crossed on this axis adds one cell to the total.
				numCells += (int)Math.Floor(Point2.X) - x;
				// Distance to the next X grid line, scaled by dy. Y's share is subtracted below,
				// so the sign of error tells which grid line the segment reaches first.
				error = (((float)Math.Floor(Point1.X) + 1f) - Point1.X) * dy;
			}
			else
			{
				xDir = -1;
				numCells += x - (int)Math.Floor(Point2.X);
				error = (Point1.X - (float)Math.Floor(Point1.X)) * dy;
			}

			// With no Y movement, error becomes negative infinity and every step is taken in X.
			// When both deltas are zero, numCells stays 1 and only the starting cell is reported.
			if (dy == 0)
			{
				yDir = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				yDir = 1;
				numCells += (int)Math.Floor(Point2.Y) - y;
				error -= (((float)Math.Floor(Point1.Y) + 1f) - Point1.Y) * dx;
			}
			else
			{
				yDir = -1;
				numCells += y - (int)Math.Floor(Point2.Y);
				error -= (Point1.Y - (float)Math.Floor(Point1.Y)) * dx;
			}

			// For (0.5,0.5)-(2.5,1.5), numCells is 4 and error starts at -0.5. The cells visited
			// are (0,0), (1,0), (1,1) and (2,1), with error moving through 0.5, -1.5 and -0.5.
			for (; numCells > 0; --numCells)
			{
				var shouldStop = false;
				callbackPerCell(new IntVector2D(x, y), ref shouldStop);
				if (shouldStop)
				{
					return;
				}

				// A positive error means the next Y grid line is reached first. A tie at exactly
				// zero, where the segment passes through a grid corner, steps in X.
				if (error > 0f)
				{
					y += yDir;
					error -= dx;
				}
				else
				{
					x += xDir;
					error += dy;
				}
			}
		}
		/// <summary>
		/// Same grid walk as the callback version, but it appends every cell to the caller's list
		/// without clearing it first. A null list throws.
		/// </summary>
		public void Raytrace(List<IntVector2D> cells)
		{
			if (cells == null)
			{
				throw new ArgumentNullException(nameof(cells));
			}

			var dx = Math.Abs(Point2.X - Point1.X);
			var dy = Math.Abs(Point2.Y - Point1.Y);

			var x = (int)Math.Floor(Point1.X);
			var y = (int)Math.Floor(Point1.Y);

			var numCells = 1;   // Starting cell is already counted
			int xDir;               // Which direction are we heading in on the X Axis?
			int yDir;               // Which direction are we heading in on the Y Axis?
			float error;
			if (dx == 0)
			{
				xDir = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				xDir = 1;
				numCells += (int)Math.Floor(Point2.X) - x;
				error = (((float)Math.Floor(Point1.X) + 1f) - Point1.X) * dy;
			}
			else
			{
				xDir = -1;
				numCells += x - (int)Math.Floor(Point2.X);
				error = (Point1.X - (float)Math.Floor(Point1.X)) * dy;
			}

			if (dy == 0)
			{
				yDir = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				yDir = 1;
				numCells += (int)Math.Floor(Point2.Y) - y;
				error -= (((float)Math.Floor(Point1.Y) + 1f) - Point1.Y) * dx;
			}
			else
			{
				yDir = -1;
				numCells += y - (int)Math.Floor(Point2.Y);
				error -= (Point1.Y - (float)Math.Floor(Point1.Y)) * dx;
			}

			for (; numCells > 0; --numCells)
			{
				cells.Add(new IntVector2D(x, y));

				if (error > 0f)
				{
					y += yDir;
					error -= dx;
				}
				else
				{
					x += xDir;
					error += dy;
				}
			}
		}
		/// <summary>
		/// Same grid walk as an iterator; the cells are computed lazily, only as the caller
		/// enumerates them.
		/// </summary>
		public IEnumerable<IntVector2D> Raytrace()
		{
			var dx = Math.Abs(Point2.X - Point1.X);
			var dy = Math.Abs(Point2.Y - Point1.Y);

			var x = (int)Math.Floor(Point1.X);
			var y = (int)Math.Floor(Point1.Y);

			var numCells = 1;   // Starting cell is already counted
			int xDir;               // Which direction are we heading in on the X Axis?
			int yDir;               // Which direction are we heading in on the Y Axis?
			float error;
			if (dx == 0)
			{
				xDir = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				xDir = 1;
				numCells += (int)Math.Floor(Point2.X) - x;
				error = (((float)Math.Floor(Point1.X) + 1f) - Point1.X) * dy;
			}
			else
			{
				xDir = -1;
				numCells += x - (int)Math.Floor(Point2.X);
				error = (Point1.X - (float)Math.Floor(Point1.X)) * dy;
			}

			if (dy == 0)
			{
				yDir = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				yDir = 1;
				numCells += (int)Math.Floor(Point2.Y) - y;
				error -= (((float)Math.Floor(Point1.Y) + 1f) - Point1.Y) * dx;
			}
			else
			{
				yDir = -1;
				numCells += y - (int)Math.Floor(Point2.Y);
				error -= (Point1.Y - (float)Math.Floor(Point1.Y)) * dx;
			}

			for (; numCells > 0; --numCells)
			{
				yield return new IntVector2D(x, y);

				if (error > 0f)
				{
					y += yDir;
					error -= dx;
				}
				else
				{
					x += xDir;
					error += dy;
				}
			}
		}

		#endregion


		#region Miscellaneous

		/// <summary>
		/// Doubled braces print literal braces, giving text like {Point1=...,Point2=...}.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{{Point1={0},Point2={1}}}", Point1, Point2);
		}

		#endregion


		#region IShape Members

		/// <summary>
		/// Intersection with a sector through the interface is not supported and always throws.
		/// </summary>
		IShape IShapeMethods<Sector>.FindIntersection(Sector s)
		{
			throw new NotSupportedException();
		}

		#endregion



		#region Special Values

		/// <summary>
		/// Both endpoints sit at the origin, so IsValid is false for it. It is assigned in the
		/// static constructor.
		/// </summary>
		public static Segment Zero;

		static Segment()
		{
			Zero = new Segment(Vector2D.Zero, Vector2D.Zero);
		}

		#endregion


		#region Tween Functions

		/// <summary>
		/// If the two segments point in opposite directions, the endpoints are paired crosswise so
		/// the segment does not flip over itself. Since Equals ignores endpoint order, the end
		/// result still equals to. For from (0,0)-(1,0) and to (1,0)-(0,0), the dot is -1, so every
		/// t yields the same segment.
		/// </summary>
		public static Segment Lerp(Segment from, Segment to, float t)
		{
			var fromDir = from.Point2 - from.Point1;
			var toDir = to.Point2 - to.Point1;

			if (fromDir.Dot(toDir) < 0f)
			{
				return new Segment(
					Vector2D.Lerp(from.Point1, to.Point2, t),
					Vector2D.Lerp(from.Point2, to.Point1, t));
			}
			else
			{
				return new Segment(
					Vector2D.Lerp(from.Point1, to.Point1, t),
					Vector2D.Lerp(from.Point2, to.Point2, t));
			}
		}

		/// <summary>
		/// Uses the same endpoint pairing rule as Lerp, with easing applied to each endpoint.
		/// </summary>
		public static Segment EaseIn(Segment from, Segment to, float t)
		{
			var fromDir = from.Point2 - from.Point1;
			var toDir = to.Point2 - to.Point1;

			if (fromDir.Dot(toDir) < 0f)
			{
				return new Segment(
					Vector2D.EaseIn(from.Point1, to.Point2, t),
					Vector2D.EaseIn(from.Point2, to.Point1, t));
			}
			else
			{
				return new Segment(
					Vector2D.EaseIn(from.Point1, to.Point1, t),
					Vector2D.EaseIn(from.Point2, to.Point2, t));
			}
		}

		/// <summary>
		/// Uses the same endpoint pairing rule as Lerp, with ease-out applied to each endpoint.
		/// </summary>
		public static Segment EaseOut(Segment from, Segment to, float t)
		{
			var fromDir = from.Point2 - from.Point1;
			var toDir = to.Point2 - to.Point1;

			if (fromDir.Dot(toDir) < 0f)
			{
				return new Segment(
					Vector2D.EaseOut(from.Point1, to.Point2, t),
					Vector2D.EaseOut(from.Point2, to.Point1, t));
			}
			else
			{
				return new Segment(
					Vector2D.EaseOut(from.Point1, to.Point1, t),
					Vector2D.EaseOut(from.Point2, to.Point2, t));
			}
		}

		/// <summary>
		/// Uses the same endpoint pairing rule as Lerp, with ease-in-out applied to each endpoint.
		/// </summary>
		public static Segment EaseInOut(Segment from, Segment to, float t)
		{
			var fromDir = from.Point2 - from.Point1;
			var toDir = to.Point2 - to.Point1;

			if (fromDir.Dot(toDir) < 0f)
			{
				return new Segment(
					Vector2D.EaseInOut(from.Point1, to.Point2, t),
					Vector2D.EaseInOut(from.Point2, to.Point1, t));
			}
			else
			{
				return new Segment(
					Vector2D.EaseInOut(from.Point1, to.Point1, t),
					Vector2D.EaseInOut(from.Point2, to.Point2, t));
			}
		}

		#endregion


		#region Operator Overloads

		/// <summary>
		/// Goes through Equals, so segments with swapped endpoints are ==.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Segment ls1, Segment ls2)
		{
			return ls1.Equals(ls2);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Segment ls1, Segment ls2)
		{
			return !ls1.Equals(ls2);
		}

		#endregion
	}
}
