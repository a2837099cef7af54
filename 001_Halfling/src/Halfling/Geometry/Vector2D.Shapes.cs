using System;

namespace Halfling.Geometry
{
	/// <summary>
	/// A point as a shape: its relations to the other shapes.
	/// </summary>
	public partial struct Vector2D : IBounded2DShape
	{
		#region IBounded2DShape

		/// <summary>
		/// A zero-size rectangle at this point.
		/// </summary>
		public Rect BoundingRect
		{
			get { return new Rect(X, Y, 0f, 0f); }
		}

		/// <summary>
		/// The point itself.
		/// </summary>
		Vector2D IBounded2DShape.Center
		{
			get { return this; }
		}

		public bool IsLeftOf(float x)
		{
			return X < x;
		}

		public bool IsRightOf(float x)
		{
			return X > x;
		}

		public bool IsAbove(float y)
		{
			return Y < y;
		}

		public bool IsBelow(float y)
		{
			return Y > y;
		}

		#endregion

		#region IShape

		/// <summary>
		/// A point contains only an equal point.
		/// </summary>
		public bool Contains(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			return s is Vector2D p && p == this;
		}

		/// <summary>
		/// A point intersects a shape that contains it.
		/// </summary>
		public bool IntersectsWith(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D p)
				return p == this;
			return s.Contains(this);
		}

		/// <summary>
		/// This point if <paramref name="s"/> contains it, else null.
		/// </summary>
		public IShape FindIntersection(IShape s)
		{
			return IntersectsWith(s) ? (IShape)this : null;
		}

		public float DistanceTo(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D p)
				return DistanceTo(p);
			return s.DistanceTo(this);
		}

		public float DistanceSquaredTo(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector2D p)
				return DistanceSquaredTo(p);
			return s.DistanceSquaredTo(this);
		}

		#endregion

		#region Typed Distances

		public float DistanceTo(Segment s) { return s.DistanceTo(this); }
		public float DistanceSquaredTo(Segment s) { return s.DistanceSquaredTo(this); }
		public float DistanceTo(Ray r) { return r.DistanceTo(this); }
		public float DistanceSquaredTo(Ray r) { return r.DistanceSquaredTo(this); }
		public float DistanceTo(Line l) { return l.DistanceTo(this); }
		public float DistanceSquaredTo(Line l) { return l.DistanceSquaredTo(this); }
		public float DistanceTo(Circle c) { return c.DistanceTo(this); }
		public float DistanceSquaredTo(Circle c) { return c.DistanceSquaredTo(this); }
		public float DistanceTo(Sector s) { return s.DistanceTo(this); }
		public float DistanceSquaredTo(Sector s) { return s.DistanceSquaredTo(this); }
		public float DistanceTo(Rect r) { return r.DistanceTo(this); }
		public float DistanceSquaredTo(Rect r) { return r.DistanceSquaredTo(this); }
		public float DistanceTo(Polygon p) { return p.DistanceTo(this); }
		public float DistanceSquaredTo(Polygon p) { return p.DistanceSquaredTo(this); }

		#endregion
	}
}
