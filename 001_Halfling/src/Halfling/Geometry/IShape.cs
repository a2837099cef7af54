/*
 * Declares shape-to-shape containment, intersection and distance queries that every shape type
 * implements.
 */
namespace Halfling.Geometry
{
	public interface IShape
	{
		bool Contains(IShape s);

		bool IntersectsWith(IShape s);

		IShape FindIntersection(IShape s);

		float DistanceTo(IShape s);

		float DistanceSquaredTo(IShape s);
	}
}
