using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// An infinite straight line through two points.
	/// </summary>
	public struct Line : I2DShape, IEquatable<Line>
	{
		#region Fields

		/// <summary>
		/// A point on the line.
		/// </summary>
		public Vector2D Point1;
		/// <summary>
		/// A second point on the line (gives its direction).
		/// </summary>
		public Vector2D Point2;

		/// <summary>
		/// Tolerance for "on the line" and "parallel" tests.
		/// </summary>
		internal const float Epsilon = 1e-5f;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates the line through two points.
		/// </summary>
		public Line(Vector2D point1, Vector2D point2)
		{
			Point1 = point1;
			Point2 = point2;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the direction vector (Point2 - Point1).
		/// </summary>
		public Vector2D Direction
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Point2 - Point1; }
		}

		/// <summary>
		/// Whether the line runs straight up and down.
		/// </summary>
		public bool IsVertical
		{
			get { return Point1.X == Point2.X; }
		}

		/// <summary>
		/// Whether the line runs straight left to right.
		/// </summary>
		public bool IsHorizontal
		{
			get { return Point1.Y == Point2.Y; }
		}

		/// <summary>
		/// Whether the two points differ (so that the line is defined).
		/// </summary>
		public bool IsValid
		{
			get { return Point1 != Point2; }
		}

		#endregion

		#region Point Math

		/// <summary>
		/// The signed side of <paramref name="p"/>: the cross product of the direction and (p - Point1).
		/// </summary>
		internal float Side(Vector2D p)
		{
			return Vector2D.CrossProduct(Point2 - Point1, p - Point1);
		}

		/// <summary>
		/// The point of the line closest to <paramref name="p"/>.
		/// </summary>
		public Vector2D FindClosestPoint(Vector2D p)
		{
			Vector2D d = Point2 - Point1;
			float lenSq = d.LengthSquared;
			if (lenSq == 0f)
				return Point1;
			float t = Vector2D.DotProduct(p - Point1, d) / lenSq;
			return Point1 + d * t;
		}

		#endregion

		#region Contains

		public bool Contains(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D point)
				return Contains(point);
			if (s is Segment segment)
				return Contains(segment.Point1) && Contains(segment.Point2);
			if (s is Ray ray)
				return CoincidesWith(ray.Line);
			if (s is Line line)
				return CoincidesWith(line);
			return false;
		}

		/// <summary>
		/// Whether <paramref name="p"/> lies on the line.
		/// </summary>
		public bool Contains(Vector2D p)
		{
			Vector2D d = Point2 - Point1;
			float len = d.Length;
			if (len == 0f)
				return p == Point1;
			return Math.Abs(Vector2D.CrossProduct(d, p - Point1)) <= Epsilon * Math.Max(1f, len * Math.Max(1f, (p - Point1).Length));
		}

		#endregion

		#region Relations

		/// <summary>
		/// Whether this line runs parallel to <paramref name="line"/> (coincident lines are parallel too).
		/// </summary>
		public bool IsParallelTo(Line line)
		{
			Vector2D d1 = Point2 - Point1;
			Vector2D d2 = line.Point2 - line.Point1;
			return Math.Abs(Vector2D.CrossProduct(d1, d2)) <= Epsilon * Math.Max(1f, d1.Length * d2.Length);
		}

		public bool IsParallelTo(Segment seg)
		{
			return IsParallelTo(seg.Line);
		}

		public bool IsParallelTo(Ray ray)
		{
			return IsParallelTo(ray.Line);
		}

		/// <summary>
		/// Whether this line and <paramref name="line"/> are the same line.
		/// </summary>
		public bool CoincidesWith(Line line)
		{
			return IsParallelTo(line) && Contains(line.Point1);
		}

		public bool CoincidesWith(Segment seg)
		{
			return CoincidesWith(seg.Line);
		}

		public bool CoincidesWith(Ray ray)
		{
			return CoincidesWith(ray.Line);
		}

		#endregion

		#region IntersectsWith

		public bool IntersectsWith(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D point)
				return Contains(point);
			if (s is Segment segment)
				return IntersectsWith(segment);
			if (s is Ray ray)
				return IntersectsWith(ray);
			if (s is Line line)
				return IntersectsWith(line);
			if (s is Circle circle)
				return IntersectsWith(circle);
			if (s is Sector sector)
				return IntersectsWith(sector);
			if (s is Rect rect)
				return IntersectsWith(rect);
			if (s is Polygon poly)
				return IntersectsWith(poly);
			return false;
		}

		/// <summary>
		/// Whether the segment touches or crosses this line.
		/// </summary>
		public bool IntersectsWith(Segment segment)
		{
			float s1 = Side(segment.Point1);
			float s2 = Side(segment.Point2);
			if (Contains(segment.Point1) || Contains(segment.Point2))
				return true;
			return (s1 < 0f && s2 > 0f) || (s1 > 0f && s2 < 0f);
		}

		public bool IntersectsWith(Ray ray)
		{
			return ray.IntersectsWith(this);
		}

		/// <summary>
		/// Two lines meet unless they are parallel and apart.
		/// </summary>
		public bool IntersectsWith(Line line)
		{
			return !IsParallelTo(line) || Contains(line.Point1);
		}

		public bool IntersectsWith(Circle circle)
		{
			return circle.IntersectsWith(this);
		}

		public bool IntersectsWith(Sector sector)
		{
			return sector.IntersectsWith(this);
		}

		public bool IntersectsWith(Rect rect)
		{
			return rect.IntersectsWith(this);
		}

		public bool IntersectsWith(Polygon poly)
		{
			return poly.IntersectsWith(this);
		}

		#endregion

		#region FindIntersection

		public IShape FindIntersection(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D point)
				return Contains(point) ? (IShape)point : null;
			if (s is Segment segment)
			{
				if (CoincidesWith(segment.Line))
					return segment;
				return FindIntersection(segment);
			}
			if (s is Ray ray)
			{
				if (CoincidesWith(ray.Line))
					return ray;
				return FindIntersection(ray);
			}
			if (s is Line line)
			{
				if (CoincidesWith(line))
					return line;
				return FindIntersection(line);
			}
			if (s is Circle circle)
				return circle.FindIntersection(this);
			if (s is Rect rect)
				return rect.FindIntersection(this);
			throw new NotSupportedException("FindIntersection type not supported.");
		}

		/// <summary>
		/// The single point where the lines cross, or null if they are parallel (or the same line).
		/// </summary>
		public Vector2D? FindIntersection(Line line)
		{
			Vector2D d1 = Point2 - Point1;
			Vector2D d2 = line.Point2 - line.Point1;
			float denom = Vector2D.CrossProduct(d1, d2);
			if (IsParallelTo(line))
				return null;
			float t = Vector2D.CrossProduct(line.Point1 - Point1, d2) / denom;
			return Point1 + d1 * t;
		}

		/// <summary>
		/// The point where the segment crosses this line, or null if it does not (or lies along it).
		/// </summary>
		public Vector2D? FindIntersection(Segment segment)
		{
			if (!IntersectsWith(segment))
				return null;
			if (Contains(segment.Point1))
				return Contains(segment.Point2) ? (Vector2D?)null : segment.Point1;
			if (Contains(segment.Point2))
				return segment.Point2;
			return FindIntersection(segment.Line);
		}

		public Vector2D? FindIntersection(Ray ray)
		{
			return ray.FindIntersection(this);
		}

		#endregion

		#region DistanceTo

		public float DistanceTo(IShape s)
		{
			return (float)Math.Sqrt(DistanceSquaredTo(s));
		}

		public float DistanceSquaredTo(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D point)
				return DistanceSquaredTo(point);
			if (s is Segment segment)
				return DistanceSquaredTo(segment);
			if (s is Ray ray)
				return DistanceSquaredTo(ray);
			if (s is Line line)
				return DistanceSquaredTo(line);
			if (s is Circle circle)
				return circle.DistanceSquaredTo(this);
			if (s is Sector sector)
				return sector.DistanceSquaredTo(this);
			if (s is Rect rect)
				return rect.DistanceSquaredTo(this);
			if (s is Polygon poly)
				return poly.DistanceSquaredTo(this);
			throw new NotSupportedException("DistanceTo type not supported.");
		}

		public float DistanceTo(Vector2D p)
		{
			return p.DistanceTo(FindClosestPoint(p));
		}

		public float DistanceSquaredTo(Vector2D p)
		{
			return p.DistanceSquaredTo(FindClosestPoint(p));
		}

		public float DistanceTo(Segment segment)
		{
			return (float)Math.Sqrt(DistanceSquaredTo(segment));
		}

		public float DistanceSquaredTo(Segment segment)
		{
			if (IntersectsWith(segment))
				return 0f;
			return Math.Min(DistanceSquaredTo(segment.Point1), DistanceSquaredTo(segment.Point2));
		}

		public float DistanceTo(Ray ray)
		{
			return ray.DistanceTo(this);
		}

		public float DistanceSquaredTo(Ray ray)
		{
			return ray.DistanceSquaredTo(this);
		}

		public float DistanceTo(Line line)
		{
			return IntersectsWith(line) ? 0f : DistanceTo(line.Point1);
		}

		public float DistanceSquaredTo(Line line)
		{
			return IntersectsWith(line) ? 0f : DistanceSquaredTo(line.Point1);
		}

		public float DistanceTo(Circle circle)
		{
			return circle.DistanceTo(this);
		}

		public float DistanceSquaredTo(Circle circle)
		{
			return circle.DistanceSquaredTo(this);
		}

		public float DistanceTo(Rect rect)
		{
			return rect.DistanceTo(this);
		}

		public float DistanceSquaredTo(Rect rect)
		{
			return rect.DistanceSquaredTo(this);
		}

		public float DistanceTo(Polygon poly)
		{
			return poly.DistanceTo(this);
		}

		public float DistanceSquaredTo(Polygon poly)
		{
			return poly.DistanceSquaredTo(this);
		}

		#endregion

		#region I2DShape

		/// <summary>
		/// A line is left of x only if it is vertical and lies left of x.
		/// </summary>
		public bool IsLeftOf(float x)
		{
			return IsVertical && Point1.X < x;
		}

		public bool IsRightOf(float x)
		{
			return IsVertical && Point1.X > x;
		}

		public bool IsAbove(float y)
		{
			return IsHorizontal && Point1.Y < y;
		}

		public bool IsBelow(float y)
		{
			return IsHorizontal && Point1.Y > y;
		}

		#endregion

		#region Transforms

		/// <summary>
		/// Returns this line rotated by <paramref name="radians"/> around <paramref name="center"/>.
		/// </summary>
		public Line RotateAround(Vector2D center, float radians)
		{
			return new Line(Point1.RotateAround(center, radians), Point2.RotateAround(center, radians));
		}

		#endregion

		#region Equality

		public override bool Equals(object obj)
		{
			return obj is Line && Equals((Line)obj);
		}

		public bool Equals(Line line)
		{
			return Point1 == line.Point1 && Point2 == line.Point2;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (Point1.GetHashCode() * 397) ^ Point2.GetHashCode();
			}
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{{Point1={0},Point2={1}}}", Point1, Point2);
		}

		public static bool operator ==(Line a, Line b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Line a, Line b)
		{
			return !a.Equals(b);
		}

		#endregion
	}
}
