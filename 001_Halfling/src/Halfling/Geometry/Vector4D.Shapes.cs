using System;

namespace Halfling.Geometry
{
	/// <summary>
	/// A Vector4D is a point shape (Matrix.Transform(IShape) transforms it like the other shapes): it contains and intersects
	/// only an equal point, and measures distance to other points of its kind.
	/// </summary>
	public partial struct Vector4D : IShape
	{
		#region IShape

		public bool Contains(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			return s is Vector4D p && p == this;
		}

		public bool IntersectsWith(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector4D p)
				return p == this;
			return s.Contains(this);
		}

		public IShape FindIntersection(IShape s)
		{
			return IntersectsWith(s) ? (IShape)this : null;
		}

		public float DistanceTo(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector4D p)
				return (p - this).Length;
			throw new NotSupportedException("A Vector4D measures distance only to another Vector4D.");
		}

		public float DistanceSquaredTo(IShape s)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (s is Vector4D p)
				return (p - this).LengthSquared;
			throw new NotSupportedException("A Vector4D measures distance only to another Vector4D.");
		}

		#endregion
	}
}
