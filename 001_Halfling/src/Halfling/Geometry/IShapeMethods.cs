namespace Halfling.Geometry
{
	/// <summary>
	/// The relations of a shape to shapes of type <typeparamref name="T"/>. A shape implements this once per
	/// shape type it knows; <see cref="GeometryHelpers"/> dispatches <see cref="IShape"/> calls to them.
	/// </summary>
	public interface IShapeMethods<in T>
		where T : IShape
	{
		bool Contains(T s);

		bool ContainedBy(T s);

		bool IntersectsWith(T s);

		IShape FindIntersection(T s);

		float DistanceTo(T s);

		float DistanceSquaredTo(T s);
	}
}
