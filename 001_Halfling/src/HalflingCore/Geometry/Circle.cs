/*
 * Represents a 2D circle as a value type with a center and a radius, and answers geometric queries
 * against other shapes: containment, intersection tests, intersection shapes, distances and
 * side-of-coordinate checks. Methods that take a general IShape go through generic GeometryHelpers
 * calls, while the typed overloads either compute the answer directly or hand it to the other
 * shape's matching method, as with Rect, RotRect and Sector. Segment and ray intersections first
 * clip the infinite line through them against the circle, then trim that chord to the shape's
 * endpoints. Static helpers build bounding circles for point sets and circle pairs, interpolate
 * between circles, and solve for the time a moving point or circle reaches another circle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Halfling.Pooling;
using Halfling.Serialization;

namespace Halfling.Geometry
{
	[ReflectiveSerialization(Explicit = true)]
	public partial struct Circle : IComparable, IFormattable
	{
		public float Area
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => 3.1415927f * Radius * Radius;
		}

		public float Perimeter
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => 6.2831855f * Radius;
		}

		/// <summary>
		/// Returns the axis-aligned square of side 2×Radius centered on Center, so it is the
		/// tightest Rect around the circle.
		/// </summary>
		public Rect BoundingRect
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => new Rect
			{
				Width = Radius * 2f,
				Height = Radius * 2f,
				Center = Center
			};
		}

		Vector2D IBounded2DShape.Center
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Center;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Circle(Vector2D center, float radius)
		{
			this.Center = center;
			this.Radius = radius;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Circle(float centerX, float centerY, float radius)
		{
			this.Center = new Vector2D(centerX, centerY);
			this.Radius = radius;
		}

		/// <summary>
		/// Only a boxed Circle can compare equal, and the typed Equals then does the work, so any
		/// other type or null gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Circle && Equals((Circle)obj);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Circle circle)
		{
			return Center.Equals(circle.Center)
				&& Radius.Equals(circle.Radius);
		}

		/// <summary>
		/// The cast throws if obj is null or not a Circle, so this comparison only accepts circles.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Circle)obj);
		}

		/// <summary>
		/// Orders circles by center first, using Vector2D's ordering, and compares radii only to
		/// break ties between equal centers.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int CompareTo(Circle circle)
		{
			int centerResult = Center.CompareTo(circle.Center);
			return centerResult != 0 ? centerResult : Radius.CompareTo(circle.Radius);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			// The 17/23 multiply-add mix runs unchecked, so overflow wraps instead of throwing.
			unchecked
			{
				int hash = 17;
				hash = hash * 23 + Center.GetHashCode();
				hash = hash * 23 + Radius.GetHashCode();
				return hash;
			}
		}

		/// <summary>
		/// Rotating a circle only moves its center, so the radius is carried over unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Circle RotateAround(Vector2D point, float radians)
		{
			return new Circle(Center.RotateAround(point, radians), Radius);
		}

		IShape I2DShape.RotateAround(Vector2D point, float radians)
		{
			return RotateAround(point, radians);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Circle RotateAroundOrigin(float radians)
		{
			return new Circle(Center.RotateAroundOrigin(radians), Radius);
		}

		IShape I2DShape.RotateAroundOrigin(float radians)
		{
			return RotateAroundOrigin(radians);
		}

		public bool Contains(IShape s)
		{
			return GeometryHelpers.Contains<Circle>(this, s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vector2D point)
		{
			// Compares squared distances so no square root is needed, and points exactly on the
			// edge count as contained.
			return Center.DistanceSquaredTo(point) <= Radius * Radius;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Segment segment)
		{
			// A circle is convex, so a segment lies inside it exactly when both endpoints do.
			return Contains(segment.Point1)
				&& Contains(segment.Point2);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Circle circle)
		{
			// The other circle fits inside when the center distance plus its radius is at most
			// this radius; if it is larger than this circle, the right side is negative and the
			// test fails.
			return Center.DistanceTo(circle.Center) <= (Radius - circle.Radius);
		}

		/// <summary>
		/// If this circle holds the sector's whole circle, the sector is inside too; a full
		/// 360-degree arc that fails that test is rejected outright.
		/// </summary>
		public bool Contains(Sector sector)
		{
			if (Contains(sector.Circle)) {
				return true;
			} else if (sector.Arc.Width != Angle.ThreeSixty) {
				// When the direction from this center to the sector's center lies within the
				// sector's arc, the answer is false; otherwise containment falls back to testing
				// the sector's two straight edges.
				Direction centerDir = Center.DirectionTo(sector.Circle.Center);
				return sector.Arc.Contains(centerDir)
					? false
					: Contains(sector.NearSegment)
						&& Contains(sector.FarSegment);
			} else {
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Rect rect)
		{
			// Testing the four corners is enough, because the circle is convex and the rectangle
			// is their convex hull.
			return Contains(rect.TopLeftCorner)
				&& Contains(rect.TopRightCorner)
				&& Contains(rect.BottomLeftCorner)
				&& Contains(rect.BottomRightCorner);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(RotRect rr)
		{
			// At zero rotation the axis-aligned corners are used directly; otherwise the rotated
			// corners come from GetCorners.
			if (rr.Rotation == Direction.Zero) {
				return Contains(rr.Rect);
			} else {
				rr.GetCorners(out Vector2D tl, out Vector2D bl, out Vector2D br, out Vector2D tr);
				return Contains(tl) && Contains(bl) && Contains(br) && Contains(tr);
			}
		}

		/// <summary>
		/// Lines and rays are unbounded, so a finite circle can never contain one of them.
		/// </summary>
		bool IShapeMethods<Line>.Contains(Line s)
		{
			return false;
		}

		bool IShapeMethods<Ray>.Contains(Ray s)
		{
			return false;
		}

		bool IShapeMethods<IShape>.ContainedBy(IShape s)
		{
			return GeometryHelpers.ContainedBy<Circle>(this, s);
		}

		/// <summary>
		/// Each ContainedBy member asks the other shape whether it contains this circle.
		/// </summary>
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
		/// A point can only contain a circle that has shrunk to that same point.
		/// </summary>
		bool IShapeMethods<Vector2D>.ContainedBy(Vector2D point)
		{
			return Radius.Equals(0f)
				&& point == Center;
		}

		public bool IntersectsWith(IShape s)
		{
			return GeometryHelpers.IntersectsWith<Circle>(this, s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Segment segment)
		{
			// DistanceTo clamps at zero, so "<= 0" means the segment touches or enters the circle.
			return DistanceTo(segment) <= 0f;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Ray ray)
		{
			return DistanceTo(ray) <= 0f;
		}

		/// <summary>
		/// Substitutes p1 + u(p2 − p1) into the circle equation to get a quadratic a·u² + b·u + cc
		/// = 0, where cc equals |p1 − c|² − r²; a non-negative discriminant means the line meets
		/// the circle. Example: a unit circle at the origin and the line through (0,0) and (1,0)
		/// give a = 1, b = 0, cc = −1 and deter = 4.
		/// </summary>
		public bool IntersectsWith(Line line)
		{
			Vector2D p1 = line.Point1;
			Vector2D p2 = line.Point2;
			Vector2D c = Center;
			float r = Radius;

			float a = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
			float b = 2 * ((p2.X - p1.X) * (p1.X - c.X) + (p2.Y - p1.Y) * (p1.Y - c.Y));
			float cc = c.X * c.X + c.Y * c.Y + p1.X * p1.X + p1.Y * p1.Y - 2 * (c.X * p1.X + c.Y * p1.Y) - r * r;
			float deter = b * b - 4 * a * cc;
			return deter >= 0f;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Circle circle)
		{
			// Circles overlap or touch when their center distance is at most the sum of the radii,
			// tested here in squared form.
			return Center.DistanceSquaredTo(circle.Center) <= (Radius + circle.Radius) * (Radius + circle.Radius);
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

		bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D s)
		{
			return Contains(s);
		}

		public IShape FindIntersection(IShape s)
		{
			return GeometryHelpers.FindIntersection<Circle>(this, s);
		}

		public Segment? FindIntersection(Segment segment)
		{
			// If both endpoints coincide, the segment is treated as a single point and returned
			// unchanged only when the circle holds it.
			if (segment.Point1 == segment.Point2) {
				// We're dealing with a point basically, so if the circle contains it, return the point
				if (Contains(segment.Point1)) {
					return segment;
				} else {
					return null;
				}
			}
			if (DistanceTo(segment) <= 0f) {
				// Takes the chord where the segment's infinite line crosses the circle, then trims
				// it to the part that lies on the segment.
				Segment? intersection = FindIntersection(segment.Line);
				if (intersection != null) {
					// Test intersection here
					if (Contains(segment.Point1)) {
						if (Contains(segment.Point2)) {
							return segment;
						} else {
							// Exactly one endpoint is inside, so one chord end lies on the
							// segment; a chord point counts as on the segment when it is no
							// farther than the segment's length from both endpoints, compared
							// squared. The inside endpoint is paired with that chord point.
							float segDist = segment.LengthSquared;
							if (segment.Point1.DistanceSquaredTo(intersection.Value.Point1) <= segDist
								&& segment.Point2.DistanceSquaredTo(intersection.Value.Point1) <= segDist) {
								return new Segment(segment.Point1, intersection.Value.Point1);
							} else {
								return new Segment(segment.Point1, intersection.Value.Point2);
							}
						}
					} else if (Contains(segment.Point2)) {
						float segDist = segment.LengthSquared;
						if (segment.Point1.DistanceSquaredTo(intersection.Value.Point1) <= segDist
							&& segment.Point2.DistanceSquaredTo(intersection.Value.Point1) <= segDist) {
							return new Segment(segment.Point2, intersection.Value.Point1);
						} else {
							return new Segment(segment.Point2, intersection.Value.Point2);
						}
					} else {
						// Both endpoints are outside while the segment still reaches the circle,
						// so the whole chord lies on the segment.
						return intersection;
					}
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		IShape IShapeMethods<Segment>.FindIntersection(Segment s)
		{
			return FindIntersection(s);
		}

		public Segment? FindIntersection(Ray ray)
		{
			if (DistanceTo(ray) <= 0f) {
				Segment? intersection = FindIntersection(ray.Line);
				if (intersection != null) {
					// Test intersection here
					if (Contains(ray.Point1)) {
						float rayLength = ray.Point1.DistanceSquaredTo(ray.Point2);
						if (intersection.Value.Point1.DistanceSquaredTo(ray.Point2) <= rayLength
							|| intersection.Value.Point1.DistanceSquaredTo(ray.Point2) <= intersection.Value.Point1.DistanceSquaredTo(ray.Point1)) {
							return new Segment(ray.Point1, intersection.Value.Point1);
						} else {
							return new Segment(ray.Point1, intersection.Value.Point2);
						}
					} else {
						// A ray that starts outside yet reaches the circle crosses it fully, so
						// the whole chord is returned.
						return intersection;
					}
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		IShape IShapeMethods<Ray>.FindIntersection(Ray s)
		{
			return FindIntersection(s);
		}

		// See http://mathworld.wolfram.com/Circle-LineIntersection.html
		public Segment? FindIntersection(Line line)
		{
			Vector2D p1 = line.Point1;
			Vector2D p2 = line.Point2;
			Vector2D c = Center;
			float r = Radius;

			float a = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
			float b = 2 * ((p2.X - p1.X) * (p1.X - c.X) + (p2.Y - p1.Y) * (p1.Y - c.Y));
			float cc = c.X * c.X + c.Y * c.Y + p1.X * p1.X + p1.Y * p1.Y - 2 * (c.X * p1.X + c.Y * p1.Y) - r * r;
			float deter = b * b - 4 * a * cc;
			// A negative discriminant means no real root, so there is no crossing; a zero
			// discriminant gives a tangent, and the returned segment has both ends at the same
			// point.
			if (deter < 0f) {
				return null;
			} else {
				float sqRoot = Mathx.Sqrt(deter);
				// The two roots u1 and u2 are parameters along p1→p2, so they map to the points p3
				// and p4. With the unit circle and the line through (0,0) and (1,0), they give
				// (1,0) and (−1,0).
				float u1 = (-b + sqRoot) / (2 * a);
				float u2 = (-b - sqRoot) / (2 * a);

				Vector2D p3 = p1 + u1 * (p2 - p1);
				Vector2D p4 = p1 + u2 * (p2 - p1);

				return new Segment(p3, p4);
			}
		}

		IShape IShapeMethods<Line>.FindIntersection(Line s)
		{
			return FindIntersection(s);
		}

		IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point)
		{
			// The point is returned boxed as an IShape when it lies inside, and null otherwise.
			return Contains(point)
				? (IShape)point
				: null;
		}

		public float DistanceTo(IShape s)
		{
			return GeometryHelpers.DistanceTo<Circle>(this, s);
		}

		public float DistanceSquaredTo(IShape s)
		{
			return GeometryHelpers.DistanceSquaredTo<Circle>(this, s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Vector2D point)
		{
			// The distance from the center minus the radius is clamped at zero, so points inside
			// or on the circle report 0.
			return Mathx.Max(Center.DistanceTo(point) - Radius, 0f);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Vector2D point)
		{
			// The squared forms square the already clamped distance, so they are also 0 for
			// anything touching the circle.
			float dist = DistanceTo(point);
			return dist * dist;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Segment seg)
		{
			return Mathx.Max(Center.DistanceTo(seg) - Radius, 0f);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Segment seg)
		{
			float dist = DistanceTo(seg);
			return dist * dist;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Ray ray)
		{
			return Mathx.Max(Center.DistanceTo(ray) - Radius, 0f);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Ray ray)
		{
			float dist = DistanceTo(ray);
			return dist * dist;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Line line)
		{
			return Mathx.Max(Center.DistanceTo(line) - Radius, 0f);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Line line)
		{
			float dist = DistanceTo(line);
			return dist * dist;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Circle circle)
		{
			// The gap between two circles is the center distance minus both radii, and it is 0
			// whenever they overlap.
			return Mathx.Max(Center.DistanceTo(circle.Center) - Radius - circle.Radius, 0f);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Circle circle)
		{
			float dist = DistanceTo(circle);
			return dist * dist;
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

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x)
		{
			// These side tests are strict and cover the whole circle: the circle must lie entirely
			// past the coordinate, so touching it gives false. IsAbove means every Y value is
			// smaller than y.
			return Center.X + Radius < x;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x)
		{
			return Center.X - Radius > x;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y)
		{
			return Center.Y + Radius < y;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y)
		{
			return Center.Y - Radius > y;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D FindPointAtDirection(float radians)
		{
			// Steps Radius along the unit vector for the given angle from the center.
			return Center + Vector2D.FromAngle(radians) * Radius;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D ClampPoint(Vector2D point)
		{
			// Points outside are pulled onto the edge along the direction from the center toward
			// them; points inside are returned as they are.
			return Contains(point)
				? point
				: FindPointAtDirection((float)Center.DirectionTo(point));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Circle Inflate(float amount)
		{
			// A negative amount shrinks the circle, and nothing stops the radius from becoming
			// negative.
			return new Circle(Center, Radius + amount);
		}

		public override string ToString()
		{
			// The doubled braces emit literal "{" and "}" around the fields.
			return string.Format("{{Center={0}, Radius={1}}}", Center, Radius);
		}

		public string ToString(string format)
		{
			return "{Center=" + Center.ToString(format) + ", Radius=" + Radius.ToString(format) + "}";
		}

		public string ToString(IFormatProvider provider)
		{
			return "{Center=" + Center.ToString(provider) + ", Radius=" + Radius.ToString(provider) + "}";
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return "{Center=" + Center.ToString(format, formatProvider) + ", Radius=" + Radius.ToString(format, formatProvider) + "}";
		}

		IShape IShapeMethods<Circle>.FindIntersection(Circle s)
		{
			// Circle-to-area intersection shapes are not computed, so these interface calls always
			// throw NotSupportedException.
			throw new NotSupportedException();
		}

		IShape IShapeMethods<Rect>.FindIntersection(Rect s)
		{
			throw new NotSupportedException();
		}

		IShape IShapeMethods<RotRect>.FindIntersection(RotRect s)
		{
			throw new NotSupportedException();
		}

		IShape IShapeMethods<Sector>.FindIntersection(Sector s)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Forms the most compact circle that can contain all the specified points.
		/// </summary>
		public static Circle? BoundPoints(params Vector2D[] points)
		{
			// Rejects a null array, then uses the default tolerance of 0.0001.
			if (points == null)
				throw new ArgumentNullException(nameof(points));

			return BoundPoints(points, 0.0001f);
		}

		/// <summary>
		/// Forms the most compact circle that can contain all the specified points.
		/// </summary>
		public static Circle? BoundPoints(IEnumerable<Vector2D> points, float epsilon = 0.0001f)
		{
			if (points == null)
				throw new ArgumentNullException(nameof(points));

			// Points are copied into a pooled list and shuffled with a constant seed, so the same
			// input always yields the same circle. The random order is what keeps the incremental
			// method fast on average.
			using (var shuffledList = TempList<Vector2D>.Alloc()) {
				shuffledList.AddRange(points);
				using (var random = TempFastRand.Alloc(ulong.MinValue)) {
					random.RandomizeOrder(shuffledList);
				}
				// Determine scope of calculation
				Circle? circle = null;
				// Grows the answer one point at a time: while a point fits within the epsilon
				// tolerance the circle is kept, and otherwise it is rebuilt as the smallest circle
				// over the points so far with that point on its edge. An empty input leaves the
				// loop unrun and returns null.
				for (int i = 0; i < shuffledList.Count; i++) {
					Vector2D p = shuffledList[i];

					if (!circle.HasValue || !IsInCircle(circle.Value, p))
						circle = MECp(shuffledList.GetRange(0, i + 1), p);
					Debug.Assert(IsInCircle(circle.Value, p));
				}
				return circle;
			}

			// Builds the smallest circle over curPoints that has temp on its boundary, starting
			// from a zero-radius circle at temp. The first outside point gives the circle whose
			// diameter joins the two points; later outside points pass both points to MECc.
			Circle MECp(List<Vector2D> curPoints, Vector2D temp)
			{
				Circle circle = new Circle(temp, 0f);
				for (int i = 0; i < curPoints.Count; i++) {
					Vector2D qq = curPoints[i];
					if (!IsInCircle(circle, qq)) {
						circle = circle.Radius == 0
							? MECq(temp, qq) // Both points are not on R, so circle is MES to p and q
							: MECc(curPoints.GetRange(0, i + 1), temp, qq);
						Debug.Assert(IsInCircle(circle, qq));
					}
				}
				Debug.Assert(IsInCircle(circle, temp));
				return circle;
			}

			// Builds the smallest circle over curPoints that has both p and q on its boundary. The
			// circle with p–q as its diameter is tried first and kept if it already holds every
			// point.
			Circle MECc(List<Vector2D> curPoints, Vector2D p, Vector2D q)
			{
				Circle temp = MECq(p, q);
				if (curPoints.TrueForAll(point => IsInCircle(temp, point)))
					return temp;

				// Resultant circle must have p and q on the border
				Circle? candL = null, candR = null;
				foreach (Vector2D i in curPoints) {
					Vector2D vq = q - p;
					// The sign of the cross product tells which side of the line p→q the point
					// lies on, and collinear points are skipped. On each side the circumcircle
					// whose center lies farthest toward that side is kept, since it is the one
					// that takes in every point on that side.
					double cross = vq.Cross(i - p);
					Circle? circ = CircleFromPoints(p, q, i);
					if (circ != null) {
						if (cross > 0.0
							&& (candL == null || vq.Cross(circ.Value.Center - p) > vq.Cross(candL.Value.Center - p)))
							candL = circ;
						else if (cross < 0.0
							&& (candR == null || vq.Cross(circ.Value.Center - p) < vq.Cross(candR.Value.Center - p)))
							candR = circ;
					}
				}

				// Select which circle to return
				if (candL == null && candR == null)
					return temp;
				if (candL == null)
					return candR.Value;
				// When both sides give a candidate, the smaller one is chosen; when neither does,
				// the diameter circle is the answer.
				return candR == null || candL.Value.Radius <= candR.Value.Radius
					? candL.Value
					: candR.Value;
			}

			Circle MECq(Vector2D a, Vector2D b)
			{
				// Create circle with points on its circumference
				Circle result = new Circle(new Vector2D((a.X + b.X) / 2, (a.Y + b.Y) / 2), a.DistanceTo(b) / 2);
				Debug.Assert(IsInCircle(result, a));
				Debug.Assert(IsInCircle(result, b));
				return result;
			}

			/// <summary>Tests whether the specified circle contains the specified point, with some small epsilon margin of error.</summary>
			bool IsInCircle(Circle circle, Vector2D point) => circle.Center.DistanceSquaredTo(point) <= ((circle.Radius + epsilon).Squared());
		}

		public static Circle BoundCircles(Circle c1, Circle c2)
		{
			// Swaps so that c2 is the larger circle, and returns it as it is if it already holds
			// c1.
			if (c1.Radius > c2.Radius) {
				Circle temp = c1;
				c1 = c2;
				c2 = temp;
			}
			if (c2.Contains(c1)) {
				return c2;
			} else {
				// The new diameter covers the far edges of both circles, so r = (d + r1 + r2) / 2,
				// and the center moves from the midpoint toward the larger circle. Example: c1 at
				// (0,0) with r1 = 1 and c2 at (10,0) with r2 = 3 give r = 7 and t = 0.6, so the
				// center is (6,0). A shared center is caught by the Contains test above, so d is
				// nonzero here.
				float d = c1.Center.DistanceTo(c2.Center);
				float r = (d + c1.Radius + c2.Radius) / 2f;
				float t = 0.5f + (c2.Radius - c1.Radius) / (2f * d);
				Vector2D c = Vector2D.Lerp(c1.Center, c2.Center, t);
				return new Circle(c, r);
			}
		}

		/// <summary>
		/// Gets a circle that is some percentage of the way along a linear path from two other circles.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Circle Lerp(Circle from, Circle to, float t)
		{
			// t is clamped to [0,1], so values beyond either end give exactly from or to.
			t = Mathx.Min(Mathx.Max(t, 0f), 1f);
			return new Circle(
				new Vector2D(
					from.Center.X + (to.Center.X - from.Center.X) * t,
					from.Center.Y + (to.Center.Y - from.Center.Y) * t),
				from.Radius + (to.Radius - from.Radius) * t);
		}

		public static Circle EaseIn(Circle from, Circle to, float t)
		{
			return new Circle(
				Vector2D.EaseIn(from.Center, to.Center, t),
				Mathx.EaseIn(from.Radius, to.Radius, t));
		}

		public static Circle EaseOut(Circle from, Circle to, float t)
		{
			return new Circle(
				Vector2D.EaseOut(from.Center, to.Center, t),
				Mathx.EaseOut(from.Radius, to.Radius, t));
		}

		public static Circle EaseInOut(Circle from, Circle to, float t)
		{
			return new Circle(
				Vector2D.EaseInOut(from.Center, to.Center, t),
				Mathx.EaseInOut(from.Radius, to.Radius, t));
		}

		/// <summary>
		/// Solves |dp + dv·t|² = r² for t. Here a is the quadratic coefficient, c the linear one, d
		/// the constant, and b holds 2a as the shared denominator.
		/// </summary>
		public static bool FindCollisionTime(Vector2D point, Vector2D pointVel, Circle circle, Vector2D circleVel, out float t)
		{
			Vector2D dp = point - circle.Center;
			Vector2D dv = pointVel - circleVel;

			float a = dv.Dot(dv);
			float b = 2 * a;
			float c = 2 * dp.Dot(dv);
			float d = dp.Dot(dp) - circle.Radius.Squared();

			float deter = (c.Squared()) - 4 * a * d;
			// With no real root there is no contact; a zero discriminant with actual relative
			// motion is a single grazing touch at t = −c / b.
			if (deter <= 0.0f) {
				// Moving parallel to circle or skimming edge
				t = -c / b;
				return deter.Equals(0.0f) && a > 0.0f;
			} else {
				float sqRoot = Mathx.Sqrt(deter);
				float t1 = (-c - sqRoot) / b;
				float t2 = (-c + sqRoot) / b;
				// Returns the earlier root, which is negative when the point is already inside or
				// the contact happened in the past.
				t = Mathx.Min(t1, t2);
				return true;
			}
		}

		public static bool FindCollisionTime(Circle c1, Vector2D c1Vel, Circle c2, Vector2D c2Vel, out float t)
		{
			// Two circles touch when c1's center reaches a circle of radius r1 + r2 around c2, so
			// the pair reduces to the point-versus-circle case.
			return FindCollisionTime(c1.Center, c1Vel, new Circle(c2.Center, c1.Radius + c2.Radius), c2Vel, out t);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Circle c1, Circle c2)
		{
			// These operators use float == on the radius, while Equals uses float.Equals, so a NaN
			// radius makes == false even where Equals returns true.
			return c1.Center == c2.Center
				&& c1.Radius == c2.Radius;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Circle c1, Circle c2)
		{
			return c1.Center != c2.Center
				|| c1.Radius != c2.Radius;
		}

		static Circle()
		{
			// Zero is assigned once, when the type is first used.
			Zero = new Circle(0, 0, 0);
		}

		internal static Circle? CircleFromPoints(Vector2D a, Vector2D b, Vector2D c)
		{
			// d is twice the cross-product determinant of the three points and is zero exactly
			// when they are collinear, which has no circumcircle.
			float d = (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y)) * 2;
			if (d.Equals(0))
				return null;
			else {
				// This is the circumcenter formula. Example: (0,0), (2,0) and (0,2) give d = 8 and
				// a center of (1,1), with the radius measured back to a.
				float x = (a.MagnitudeSquared * (b.Y - c.Y) + b.MagnitudeSquared * (c.Y - a.Y) + c.MagnitudeSquared * (a.Y - b.Y)) / d;
				float y = (a.MagnitudeSquared * (c.X - b.X) + b.MagnitudeSquared * (a.X - c.X) + c.MagnitudeSquared * (b.X - a.X)) / d;
				Vector2D center = new Vector2D(x, y);
				return new Circle(center, center.DistanceTo(a));
			}
		}
	}
}
