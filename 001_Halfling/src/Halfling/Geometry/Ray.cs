using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// A half-line that starts at <see cref="Point1"/> and runs through <see cref="Point2"/> without end.
	/// </summary>
	public struct Ray : I2DShape, IEquatable<Ray>
	{
		#region Fields

		/// <summary>
		/// The start of the ray.
		/// </summary>
		public Vector2D Point1;
		/// <summary>
		/// A point the ray passes through (gives its direction).
		/// </summary>
		public Vector2D Point2;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates the ray from <paramref name="point1"/> through <paramref name="point2"/>.
		/// </summary>
		public Ray(Vector2D point1, Vector2D point2)
		{
			Point1 = point1;
			Point2 = point2;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the line the ray lies on.
		/// </summary>
		public Line Line
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Line(Point1, Point2); }
		}

		/// <summary>
		/// Gets the direction vector (Point2 - Point1).
		/// </summary>
		public Vector2D Direction
		{
			get { return Point2 - Point1; }
		}

		/// <summary>
		/// Whether the two points differ (so that the ray is defined).
		/// </summary>
		public bool IsValid
		{
			get { return Point1 != Point2; }
		}

		#endregion

		#region Point Math

		/// <summary>
		/// The parameter t of the point of the ray's line nearest <paramref name="p"/> (0 = Point1, 1 = Point2).
		/// </summary>
		private float Project(Vector2D p)
		{
			Vector2D d = Point2 - Point1;
			float lenSq = d.LengthSquared;
			if (lenSq == 0f)
				return 0f;
			return Vector2D.DotProduct(p - Point1, d) / lenSq;
		}

		/// <summary>
		/// Whether a point known to be on the ray's line lies on the ray.
		/// </summary>
		private bool IsAhead(Vector2D p)
		{
			return Vector2D.DotProduct(p - Point1, Point2 - Point1) >= -Line.Epsilon;
		}

		/// <summary>
		/// The point of the ray closest to <paramref name="p"/>.
		/// </summary>
		public Vector2D FindClosestPoint(Vector2D p)
		{
			float t = Project(p);
			if (t <= 0f)
				return Point1;
			return Point1 + (Point2 - Point1) * t;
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
				return Line.CoincidesWith(ray.Line) && Contains(ray.Point1) && IsAhead(Point1 + (ray.Point2 - ray.Point1));
			return false;
		}

		/// <summary>
		/// Whether <paramref name="p"/> lies on the ray.
		/// </summary>
		public bool Contains(Vector2D p)
		{
			return Line.Contains(p) && IsAhead(p);
		}

		#endregion

		#region Relations

		public bool IsParallelTo(Line line)
		{
			return Line.IsParallelTo(line);
		}

		public bool IsParallelTo(Ray ray)
		{
			return Line.IsParallelTo(ray.Line);
		}

		public bool IsParallelTo(Segment seg)
		{
			return Line.IsParallelTo(seg.Line);
		}

		/// <summary>
		/// Whether the ray and the segment lie on one line and overlap.
		/// </summary>
		public bool CoincidesWith(Segment seg)
		{
			return Line.CoincidesWith(seg.Line) && (Contains(seg.Point1) || Contains(seg.Point2));
		}

		/// <summary>
		/// Whether the two rays lie on one line and overlap.
		/// </summary>
		public bool CoincidesWith(Ray ray)
		{
			return Line.CoincidesWith(ray.Line) && (Contains(ray.Point1) || ray.Contains(Point1));
		}

		public bool CoincidesWith(Line line)
		{
			return Line.CoincidesWith(line);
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
		/// Whether the segment touches or crosses the ray.
		/// </summary>
		public bool IntersectsWith(Segment segment)
		{
			Line line = Line;
			if (line.CoincidesWith(segment.Line))
				return CoincidesWith(segment);
			if (!line.IntersectsWith(segment))
				return false;
			Vector2D? p = line.FindIntersection(segment);
			if (p == null)
				return Contains(segment.Point1) || Contains(segment.Point2);
			return IsAhead(p.Value);
		}

		public bool IntersectsWith(Ray ray)
		{
			Line line = Line;
			if (line.CoincidesWith(ray.Line))
				return CoincidesWith(ray);
			Vector2D? p = line.FindIntersection(ray.Line);
			return p != null && IsAhead(p.Value) && ray.IsAhead(p.Value);
		}

		public bool IntersectsWith(Line line)
		{
			if (Line.CoincidesWith(line))
				return true;
			Vector2D? p = line.FindIntersection(Line);
			return p != null && IsAhead(p.Value);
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
				return CoincidesWith(segment) ? FindOverlap(segment.Point1, segment.Point2) : FindIntersection(segment);
			if (s is Ray ray)
			{
				if (!CoincidesWith(ray))
					return FindIntersection(ray);
				if (Vector2D.DotProduct(Direction, ray.Direction) > 0f)
					return Contains(ray.Point1) ? ray : this;
				return FindOverlap(Point1, ray.Point1);
			}
			if (s is Line line)
				return CoincidesWith(line) ? (IShape)this : FindIntersection(line);
			if (s is Circle circle)
				return circle.FindIntersection(this);
			if (s is Rect rect)
				return rect.FindIntersection(this);
			throw new NotSupportedException("FindIntersection type not supported.");
		}

		/// <summary>
		/// The part of the ray between two points on its line, at least one of them on the ray.
		/// </summary>
		private IShape FindOverlap(Vector2D a, Vector2D b)
		{
			if (Project(a) > Project(b))
			{
				Vector2D tmp = a;
				a = b;
				b = tmp;
			}
			if (!IsAhead(a))
				a = Point1;
			if (a == b)
				return a;
			return new Segment(a, b);
		}

		/// <summary>
		/// The point where the segment crosses the ray, or null if it does not (or runs along it).
		/// </summary>
		public Vector2D? FindIntersection(Segment segment)
		{
			Line line = Line;
			if (line.CoincidesWith(segment.Line))
				return null;
			Vector2D? p = line.FindIntersection(segment);
			if (p != null && IsAhead(p.Value))
				return p;
			return null;
		}

		/// <summary>
		/// The point where the rays cross, or null.
		/// </summary>
		public Vector2D? FindIntersection(Ray ray)
		{
			Vector2D? p = Line.FindIntersection(ray.Line);
			if (p != null && IsAhead(p.Value) && ray.IsAhead(p.Value))
				return p;
			return null;
		}

		/// <summary>
		/// The point where the line crosses the ray, or null.
		/// </summary>
		public Vector2D? FindIntersection(Line line)
		{
			Vector2D? p = line.FindIntersection(Line);
			if (p != null && IsAhead(p.Value))
				return p;
			return null;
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
			return Math.Min(
				Math.Min(DistanceSquaredTo(segment.Point1), DistanceSquaredTo(segment.Point2)),
				segment.DistanceSquaredTo(Point1));
		}

		public float DistanceTo(Ray ray)
		{
			return (float)Math.Sqrt(DistanceSquaredTo(ray));
		}

		public float DistanceSquaredTo(Ray ray)
		{
			if (IntersectsWith(ray))
				return 0f;
			return Math.Min(DistanceSquaredTo(ray.Point1), ray.DistanceSquaredTo(Point1));
		}

		public float DistanceTo(Line line)
		{
			return (float)Math.Sqrt(DistanceSquaredTo(line));
		}

		public float DistanceSquaredTo(Line line)
		{
			if (IntersectsWith(line))
				return 0f;
			return line.DistanceSquaredTo(Point1);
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

		public bool IsLeftOf(float x)
		{
			return Point1.X < x && Point2.X <= Point1.X;
		}

		public bool IsRightOf(float x)
		{
			return Point1.X > x && Point2.X >= Point1.X;
		}

		public bool IsAbove(float y)
		{
			return Point1.Y < y && Point2.Y <= Point1.Y;
		}

		public bool IsBelow(float y)
		{
			return Point1.Y > y && Point2.Y >= Point1.Y;
		}

		#endregion

		#region Transforms

		/// <summary>
		/// Returns this ray rotated by <paramref name="radians"/> around <paramref name="center"/>.
		/// </summary>
		public Ray RotateAround(Vector2D center, float radians)
		{
			return new Ray(Point1.RotateAround(center, radians), Point2.RotateAround(center, radians));
		}

		#endregion

		#region Equality

		public override bool Equals(object obj)
		{
			return obj is Ray && Equals((Ray)obj);
		}

		public bool Equals(Ray ray)
		{
			return Point1 == ray.Point1 && Point2 == ray.Point2;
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

		public static bool operator ==(Ray a, Ray b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Ray a, Ray b)
		{
			return !a.Equals(b);
		}

		#endregion
	}
}
