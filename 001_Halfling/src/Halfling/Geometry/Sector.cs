using System;
using System.Collections.Generic;
using System.Globalization;

namespace Halfling.Geometry
{
	/// <summary>
	/// A pie slice: the part of a <see cref="Geometry.Circle"/> that lies within an <see cref="Geometry.Arc"/> of directions from its center.
	/// </summary>
	public struct Sector : IBounded2DShape, IEquatable<Sector>
	{
		#region Fields

		/// <summary>
		/// The circle the sector is cut from.
		/// </summary>
		public Circle Circle;
		/// <summary>
		/// The directions (from the circle's center) the sector covers.
		/// </summary>
		public Arc Arc;

		/// <summary>
		/// How many straight pieces approximate the curved edge in distance tests.
		/// </summary>
		private const int ArcSteps = 16;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a sector from a circle and an arc.
		/// </summary>
		public Sector(Circle circle, Arc arc)
		{
			Circle = circle;
			Arc = arc;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The center of the circle (the tip of the slice).
		/// </summary>
		public Vector2D Center
		{
			get { return Circle.Center; }
		}

		/// <summary>
		/// The straight edge along the arc's near edge.
		/// </summary>
		public Segment NearSegment
		{
			get { return new Segment(Circle.Center, Circle.Center + Vector2D.FromAngle(Arc.NearEdge) * Circle.Radius); }
		}

		/// <summary>
		/// The straight edge along the arc's far edge.
		/// </summary>
		public Segment FarSegment
		{
			get { return new Segment(Circle.Center, Circle.Center + Vector2D.FromAngle(Arc.FarEdge) * Circle.Radius); }
		}

		/// <summary>
		/// The smallest axis-aligned rectangle holding the sector.
		/// </summary>
		public Rect BoundingRect
		{
			get
			{
				var points = new List<Vector2D>(7) { Circle.Center, NearSegment.Point2, FarSegment.Point2 };
				float[] extremes = { 0f, (float)(Math.PI / 2), (float)Math.PI, (float)(-Math.PI / 2) };
				foreach (float a in extremes)
				{
					if (Arc.Contains(a))
						points.Add(Circle.Center + Vector2D.FromAngle(a) * Circle.Radius);
				}
				return Rect.BoundPoints(points);
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Points along the curved edge, from the near edge to the far edge.
		/// </summary>
		private IEnumerable<Vector2D> GetArcPoints()
		{
			float near = Arc.NearEdge;
			float width = Arc.Width;
			for (int i = 0; i <= ArcSteps; i++)
				yield return Circle.Center + Vector2D.FromAngle(near + width * i / ArcSteps) * Circle.Radius;
		}

		/// <summary>
		/// The straight pieces that approximate the curved edge.
		/// </summary>
		private IEnumerable<Segment> GetArcSegments()
		{
			Vector2D? prev = null;
			foreach (Vector2D p in GetArcPoints())
			{
				if (prev != null)
					yield return new Segment(prev.Value, p);
				prev = p;
			}
		}

		/// <summary>
		/// The two straight edges and the pieces of the curved edge.
		/// </summary>
		private IEnumerable<Segment> GetOutline()
		{
			yield return NearSegment;
			yield return FarSegment;
			foreach (Segment s in GetArcSegments())
				yield return s;
		}

		/// <summary>
		/// Whether a point on the circle's rim (or a chord end) lies within the arc.
		/// </summary>
		private bool ArcCovers(Vector2D p)
		{
			return p == Circle.Center || Arc.Contains(Circle.Center.DirectionTo(p));
		}

		/// <summary>
		/// Whether a chord of the circle (as found by Circle.FindIntersection) touches the sector.
		/// </summary>
		private bool ChordTouches(Segment? chord)
		{
			return chord != null && (ArcCovers(chord.Value.Point1) || ArcCovers(chord.Value.Point2));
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
				return Contains(segment);
			if (s is Circle circle)
				return Contains(circle);
			if (s is Sector sector)
				return Contains(sector);
			if (s is Rect rect)
				return Contains(rect);
			if (s is Polygon poly)
				return Contains(poly);
			return false;
		}

		/// <summary>
		/// Whether <paramref name="p"/> lies in the slice.
		/// </summary>
		public bool Contains(Vector2D p)
		{
			return Circle.Contains(p) && ArcCovers(p);
		}

		/// <summary>
		/// Whether the whole segment lies in the slice.
		/// </summary>
		public bool Contains(Segment segment)
		{
			if (!Contains(segment.Point1) || !Contains(segment.Point2))
				return false;
			// A slice wider than a half circle is not convex: the segment may leave it across the tip.
			if ((float)Arc.Width > Math.PI)
			{
				Vector2D? a = NearSegment.FindIntersection(segment);
				Vector2D? b = FarSegment.FindIntersection(segment);
				if ((a != null && a.Value != segment.Point1 && a.Value != segment.Point2)
					|| (b != null && b.Value != segment.Point1 && b.Value != segment.Point2))
					return false;
			}
			return true;
		}

		public bool Contains(Circle circle)
		{
			return Contains(circle.Center) && Circle.Contains(circle)
				&& NearSegment.DistanceTo(circle.Center) >= circle.Radius
				&& FarSegment.DistanceTo(circle.Center) >= circle.Radius;
		}

		public bool Contains(Sector sector)
		{
			foreach (Segment s in sector.GetOutline())
			{
				if (!Contains(s))
					return false;
			}
			return true;
		}

		public bool Contains(Rect rect)
		{
			return Contains(rect.TopSegment) && Contains(rect.BottomSegment)
				&& Contains(rect.LeftSegment) && Contains(rect.RightSegment);
		}

		public bool Contains(Polygon poly)
		{
			foreach (Segment s in poly.Edges)
			{
				if (!Contains(s))
					return false;
			}
			return true;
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

		public bool IntersectsWith(Segment segment)
		{
			if (Contains(segment.Point1) || Contains(segment.Point2))
				return true;
			if (NearSegment.IntersectsWith(segment) || FarSegment.IntersectsWith(segment))
				return true;
			return ChordTouches(Circle.FindIntersection(segment));
		}

		public bool IntersectsWith(Ray ray)
		{
			if (Contains(ray.Point1))
				return true;
			if (ray.IntersectsWith(NearSegment) || ray.IntersectsWith(FarSegment))
				return true;
			return ChordTouches(Circle.FindIntersection(ray));
		}

		public bool IntersectsWith(Line line)
		{
			if (line.IntersectsWith(NearSegment) || line.IntersectsWith(FarSegment))
				return true;
			return ChordTouches(Circle.FindIntersection(line));
		}

		public bool IntersectsWith(Circle circle)
		{
			if (Contains(circle.Center) || circle.Contains(Circle.Center))
				return true;
			if (circle.IntersectsWith(NearSegment) || circle.IntersectsWith(FarSegment))
				return true;
			// Otherwise only the curved edge can touch: the nearest rim point toward the circle must be in the arc.
			return Circle.IntersectsWith(circle) && ArcCovers(circle.Center);
		}

		public bool IntersectsWith(Sector sector)
		{
			if (Contains(sector.Center) || sector.Contains(Center))
				return true;
			foreach (Segment s in sector.GetOutline())
			{
				if (IntersectsWith(s))
					return true;
			}
			return false;
		}

		public bool IntersectsWith(Rect rect)
		{
			if (rect.Contains(Circle.Center))
				return true;
			return IntersectsWith(rect.TopSegment) || IntersectsWith(rect.BottomSegment)
				|| IntersectsWith(rect.LeftSegment) || IntersectsWith(rect.RightSegment);
		}

		public bool IntersectsWith(Polygon poly)
		{
			if (poly.Contains(Circle.Center))
				return true;
			foreach (Segment s in poly.Edges)
			{
				if (IntersectsWith(s))
					return true;
			}
			return false;
		}

		#endregion

		#region FindIntersection

		/// <summary>
		/// Only point intersections are supported.
		/// </summary>
		public IShape FindIntersection(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D point)
				return Contains(point) ? (IShape)point : null;
			throw new NotSupportedException("FindIntersection type not supported.");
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
			if (s is Circle circle)
				return DistanceSquaredTo(circle);
			if (IntersectsWith(s))
				return 0f;
			float best = float.MaxValue;
			foreach (Segment edge in GetOutline())
				best = Math.Min(best, edge.DistanceSquaredTo(s));
			return best;
		}

		public float DistanceTo(Vector2D p)
		{
			return (float)Math.Sqrt(DistanceSquaredTo(p));
		}

		public float DistanceSquaredTo(Vector2D p)
		{
			if (Contains(p))
				return 0f;
			float best = Math.Min(NearSegment.DistanceSquaredTo(p), FarSegment.DistanceSquaredTo(p));
			if (ArcCovers(p))
			{
				float d = Math.Abs(Circle.Center.DistanceTo(p) - Circle.Radius);
				best = Math.Min(best, d * d);
			}
			return best;
		}

		public float DistanceTo(Circle circle)
		{
			return (float)Math.Sqrt(DistanceSquaredTo(circle));
		}

		public float DistanceSquaredTo(Circle circle)
		{
			if (IntersectsWith(circle))
				return 0f;
			float d = Math.Max((float)Math.Sqrt(DistanceSquaredTo(circle.Center)) - circle.Radius, 0f);
			return d * d;
		}

		public float DistanceTo(Segment s) { return DistanceTo((IShape)s); }
		public float DistanceSquaredTo(Segment s) { return DistanceSquaredTo((IShape)s); }
		public float DistanceTo(Ray r) { return DistanceTo((IShape)r); }
		public float DistanceSquaredTo(Ray r) { return DistanceSquaredTo((IShape)r); }
		public float DistanceTo(Line l) { return DistanceTo((IShape)l); }
		public float DistanceSquaredTo(Line l) { return DistanceSquaredTo((IShape)l); }
		public float DistanceTo(Rect r) { return DistanceTo((IShape)r); }
		public float DistanceSquaredTo(Rect r) { return DistanceSquaredTo((IShape)r); }
		public float DistanceTo(Polygon p) { return DistanceTo((IShape)p); }
		public float DistanceSquaredTo(Polygon p) { return DistanceSquaredTo((IShape)p); }
		public float DistanceTo(Sector s) { return DistanceTo((IShape)s); }
		public float DistanceSquaredTo(Sector s) { return DistanceSquaredTo((IShape)s); }

		#endregion

		#region I2DShape

		public bool IsLeftOf(float x)
		{
			return BoundingRect.Right < x;
		}

		public bool IsRightOf(float x)
		{
			return BoundingRect.Left > x;
		}

		public bool IsAbove(float y)
		{
			return BoundingRect.Bottom < y;
		}

		public bool IsBelow(float y)
		{
			return BoundingRect.Top > y;
		}

		#endregion

		#region Transforms

		/// <summary>
		/// Returns this sector rotated by <paramref name="radians"/> around <paramref name="center"/>.
		/// </summary>
		public Sector RotateAround(Vector2D center, float radians)
		{
			return new Sector(new Circle(Circle.Center.RotateAround(center, radians), Circle.Radius),
				new Arc(Arc.NearEdge + radians, Arc.Width));
		}

		#endregion

		#region Equality

		public override bool Equals(object obj)
		{
			return obj is Sector && Equals((Sector)obj);
		}

		public bool Equals(Sector s)
		{
			return Circle.Equals(s.Circle) && Arc.Equals(s.Arc);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (Circle.GetHashCode() * 397) ^ Arc.GetHashCode();
			}
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{{Circle={0},Arc={1}}}", Circle, Arc);
		}

		public static bool operator ==(Sector a, Sector b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Sector a, Sector b)
		{
			return !a.Equals(b);
		}

		#endregion
	}
}
