/*
 * Routes the shape-to-shape relations of a generic shape to the typed IShapeMethods
 * implementations it has. Each dispatcher first rejects a null s, then switches on the runtime
 * type of s; a case fires only when s is that type and shape also implements IShapeMethods for it.
 * When no case fires, each dispatcher has its own fallback: Contains returns false,
 * FindIntersection throws, and the others put the question to s with the roles reversed. The two
 * helpers at the end choose a strict or non-strict comparison from a flag.
 */
using System;

namespace Halfling.Geometry
{
	/// <summary>
	/// Dispatches the <see cref="IShape"/> relations of a shape that implements <see cref="IShapeMethods{T}"/> to
	/// the typed method for the other shape's type, and holds small comparison helpers.
	/// </summary>
	public static class GeometryHelpers
	{
		#region Dispatch

		/// <summary>
		/// Whether <paramref name="shape"/> contains <paramref name="s"/>.
		/// </summary>
		public static bool Contains<TShape>(TShape shape, IShape s) where TShape : IShape
		{
			// Only s is checked for null here; shape is not checked.
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			// A type match alone is not enough because of the when guard: for a Circle s whose
			// shape lacks IShapeMethods<Circle>, the Circle case is skipped, and the Contains
			// fallback is reached.
			switch (s)
			{
				// Example: with shape a Rect that implements IShapeMethods<Circle> and s a Circle,
				// the Circle case binds v to the Circle and m to that interface, and the call
				// becomes m.Contains(v).
				case Vector2D v when shape is IShapeMethods<Vector2D> m: return m.Contains(v);
				case Segment v when shape is IShapeMethods<Segment> m: return m.Contains(v);
				case Ray v when shape is IShapeMethods<Ray> m: return m.Contains(v);
				case Line v when shape is IShapeMethods<Line> m: return m.Contains(v);
				case Circle v when shape is IShapeMethods<Circle> m: return m.Contains(v);
				case Sector v when shape is IShapeMethods<Sector> m: return m.Contains(v);
				case Rect v when shape is IShapeMethods<Rect> m: return m.Contains(v);
				case RotRect v when shape is IShapeMethods<RotRect> m: return m.Contains(v);
				case Polygon v when shape is IShapeMethods<Polygon> m: return m.Contains(v);
			}
			// No reverse query is tried: without a typed method for s, containment is reported as
			// false.
			return false;
		}

		/// <summary>
		/// Whether <paramref name="s"/> contains <paramref name="shape"/>.
		/// </summary>
		public static bool ContainedBy<TShape>(TShape shape, IShape s) where TShape : IShape
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			switch (s)
			{
				case Vector2D v when shape is IShapeMethods<Vector2D> m: return m.ContainedBy(v);
				case Segment v when shape is IShapeMethods<Segment> m: return m.ContainedBy(v);
				case Ray v when shape is IShapeMethods<Ray> m: return m.ContainedBy(v);
				case Line v when shape is IShapeMethods<Line> m: return m.ContainedBy(v);
				case Circle v when shape is IShapeMethods<Circle> m: return m.ContainedBy(v);
				case Sector v when shape is IShapeMethods<Sector> m: return m.ContainedBy(v);
				case Rect v when shape is IShapeMethods<Rect> m: return m.ContainedBy(v);
				case RotRect v when shape is IShapeMethods<RotRect> m: return m.ContainedBy(v);
				case Polygon v when shape is IShapeMethods<Polygon> m: return m.ContainedBy(v);
			}
			// Falls back to asking s whether it contains shape, which is the same relation seen
			// from the other side.
			return s.Contains(shape);
		}

		/// <summary>
		/// Whether <paramref name="shape"/> and <paramref name="s"/> touch or overlap.
		/// </summary>
		public static bool IntersectsWith<TShape>(TShape shape, IShape s) where TShape : IShape
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			switch (s)
			{
				case Vector2D v when shape is IShapeMethods<Vector2D> m: return m.IntersectsWith(v);
				case Segment v when shape is IShapeMethods<Segment> m: return m.IntersectsWith(v);
				case Ray v when shape is IShapeMethods<Ray> m: return m.IntersectsWith(v);
				case Line v when shape is IShapeMethods<Line> m: return m.IntersectsWith(v);
				case Circle v when shape is IShapeMethods<Circle> m: return m.IntersectsWith(v);
				case Sector v when shape is IShapeMethods<Sector> m: return m.IntersectsWith(v);
				case Rect v when shape is IShapeMethods<Rect> m: return m.IntersectsWith(v);
				case RotRect v when shape is IShapeMethods<RotRect> m: return m.IntersectsWith(v);
				case Polygon v when shape is IShapeMethods<Polygon> m: return m.IntersectsWith(v);
			}
			// Intersection does not depend on order, so the question is passed to s with the
			// arguments swapped.
			return s.IntersectsWith(shape);
		}

		/// <summary>
		/// The shape where <paramref name="shape"/> and <paramref name="s"/> overlap, or null.
		/// </summary>
		public static IShape FindIntersection<TShape>(TShape shape, IShape s) where TShape : IShape
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			switch (s)
			{
				case Vector2D v when shape is IShapeMethods<Vector2D> m: return m.FindIntersection(v);
				case Segment v when shape is IShapeMethods<Segment> m: return m.FindIntersection(v);
				case Ray v when shape is IShapeMethods<Ray> m: return m.FindIntersection(v);
				case Line v when shape is IShapeMethods<Line> m: return m.FindIntersection(v);
				case Circle v when shape is IShapeMethods<Circle> m: return m.FindIntersection(v);
				case Sector v when shape is IShapeMethods<Sector> m: return m.FindIntersection(v);
				case Rect v when shape is IShapeMethods<Rect> m: return m.FindIntersection(v);
				case RotRect v when shape is IShapeMethods<RotRect> m: return m.FindIntersection(v);
				case Polygon v when shape is IShapeMethods<Polygon> m: return m.FindIntersection(v);
			}
			// Unlike the other dispatchers there is no fallback result, so an unknown pairing
			// throws; the message names the type argument TShape, not shape's runtime type, so a
			// call made through IShape reports "IShape".
			throw new NotSupportedException(String.Format("The intersection of a {0} and a {1} is not supported.",
				typeof(TShape).Name, s.GetType().Name));
		}

		/// <summary>
		/// The distance between <paramref name="shape"/> and <paramref name="s"/> (0 when they touch).
		/// </summary>
		public static float DistanceTo<TShape>(TShape shape, IShape s) where TShape : IShape
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			switch (s)
			{
				case Vector2D v when shape is IShapeMethods<Vector2D> m: return m.DistanceTo(v);
				case Segment v when shape is IShapeMethods<Segment> m: return m.DistanceTo(v);
				case Ray v when shape is IShapeMethods<Ray> m: return m.DistanceTo(v);
				case Line v when shape is IShapeMethods<Line> m: return m.DistanceTo(v);
				case Circle v when shape is IShapeMethods<Circle> m: return m.DistanceTo(v);
				case Sector v when shape is IShapeMethods<Sector> m: return m.DistanceTo(v);
				case Rect v when shape is IShapeMethods<Rect> m: return m.DistanceTo(v);
				case RotRect v when shape is IShapeMethods<RotRect> m: return m.DistanceTo(v);
				case Polygon v when shape is IShapeMethods<Polygon> m: return m.DistanceTo(v);
			}
			// Distance does not depend on order, so s measures the gap to shape instead.
			return s.DistanceTo(shape);
		}

		/// <summary>
		/// The squared distance between <paramref name="shape"/> and <paramref name="s"/> (0 when they touch).
		/// </summary>
		public static float DistanceSquaredTo<TShape>(TShape shape, IShape s) where TShape : IShape
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			switch (s)
			{
				case Vector2D v when shape is IShapeMethods<Vector2D> m: return m.DistanceSquaredTo(v);
				case Segment v when shape is IShapeMethods<Segment> m: return m.DistanceSquaredTo(v);
				case Ray v when shape is IShapeMethods<Ray> m: return m.DistanceSquaredTo(v);
				case Line v when shape is IShapeMethods<Line> m: return m.DistanceSquaredTo(v);
				case Circle v when shape is IShapeMethods<Circle> m: return m.DistanceSquaredTo(v);
				case Sector v when shape is IShapeMethods<Sector> m: return m.DistanceSquaredTo(v);
				case Rect v when shape is IShapeMethods<Rect> m: return m.DistanceSquaredTo(v);
				case RotRect v when shape is IShapeMethods<RotRect> m: return m.DistanceSquaredTo(v);
				case Polygon v when shape is IShapeMethods<Polygon> m: return m.DistanceSquaredTo(v);
			}
			// Same swap as DistanceTo, applied to the squared value.
			return s.DistanceSquaredTo(shape);
		}

		#endregion

		#region Comparisons

		/// <summary>
		/// <paramref name="value"/> &gt; <paramref name="bound"/> when <paramref name="exclusive"/>, else &gt;=.
		/// </summary>
		public static bool GreaterThan(float value, float bound, bool exclusive)
		{
			// Example: GreaterThan(2, 2, true) is false and GreaterThan(2, 2, false) is true; the
			// flag decides whether the bound itself passes.
			return exclusive ? value > bound : value >= bound;
		}

		/// <summary>
		/// <paramref name="value"/> &lt; <paramref name="bound"/> when <paramref name="exclusive"/>, else &lt;=.
		/// </summary>
		public static bool LessThan(float value, float bound, bool exclusive)
		{
			// Mirror of GreaterThan: LessThan(3, 3, true) is false and LessThan(3, 3, false) is
			// true. If value is NaN, both forms return false.
			return exclusive ? value < bound : value <= bound;
		}

		#endregion
	}
}
