/*
 * Defines how a search shape is compared with a stored position shape: equality, containment
 * either way, intersection, distances, side-of-line tests and bounding rectangles. Both type
 * parameters are contravariant, so a tester written for a base shape type also accepts derived
 * shapes.
 */
namespace Halfling.Geometry.Containers
{
	public interface IShapeTester<in TSearch, in TPos>
		where TSearch : IShape
		where TPos : IShape
	{
		bool SearchEqualsPos(TSearch search, TPos pos);

		bool SearchContainsPos(TSearch search, TPos pos);

		/// <summary>
		/// Containment is not symmetric, so the reverse test is declared separately.
		/// </summary>
		bool PosContainsSearch(TPos pos, TSearch search);

		bool SearchIntersectsWithPos(TSearch search, TPos pos);

		float DistanceBetweenSearchPos(TSearch search, TPos pos);

		float DistanceSquaredBetweenSearchPos(TSearch search, TPos pos);

		/// <summary>
		/// Each axis test takes a single coordinate and asks which side of that line the shape lies
		/// on.
		/// </summary>
		bool SearchIsLeftOf(TSearch search, float x);

		bool SearchIsRightOf(TSearch search, float x);

		bool SearchIsAbove(TSearch search, float y);

		bool SearchIsBelow(TSearch search, float y);

		bool PosIsLeftOf(TPos pos, float x);

		bool PosIsRightOf(TPos pos, float x);

		bool PosIsAbove(TPos pos, float y);

		bool PosIsBelow(TPos pos, float y);

		Rect GetSearchBoundingRect(TSearch search);

		Rect GetPosBoundingRect(TPos pos);
	}
}
