/*
 * Checks spatial queries: GeoTree search by intersection and containment, moving entries and
 * filtering by layer mask, point containment in a concave polygon, and cutting lines against a
 * rectangle. Each test builds its own shapes, and tree results are sorted before comparison.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class GeometryTests
	{
		[Fact]
		public void GeoTreeFindsWhatASearchAreaTouchesAndFollowsMoves()
		{
			var tree = new GeoTree<string, Rect>();
			tree.Add("a", new Rect(0, 0, 10, 10));
			tree.Add("b", new Rect(20, 0, 10, 10));
			tree.Add("c", new Rect(0, 20, 10, 10));
			tree.Add("d", new Rect(100, 100, 5, 5));

			// The search strip spans x 5 to 25 and y 5 to 7, so it overlaps a and b but misses c,
			// which starts at y 20, and d.
			var search = new Rect(5, 5, 20, 2);
			// Results are sorted so the check does not depend on the tree's order.
			Assert.Equal(new[] { "a", "b" }, tree.FindIntersectsWith(search).Select(g => g.Object).OrderBy(s => s));

			// After the move, d covers x 12 to 14 and y 4 to 6, which overlaps the search strip.
			Assert.True(tree.Move("d", new Rect(12, 4, 2, 2)));
			Assert.Equal(new[] { "a", "b", "d" }, tree.FindIntersectsWith(search).Select(g => g.Object).OrderBy(s => s));
			// Only d lies wholly inside x 11 to 19; a ends at 10 and b starts at 20.
			Assert.Equal(new[] { "d" }, tree.FindWithin(new Rect(11, 0, 8, 10)).Select(g => g.Object));
			// Moving an object the tree doesn't hold returns false.
			Assert.False(tree.Move("zzz", new Rect(0, 0, 1, 1)));
		}

		[Fact]
		public void GeoTreeLayerMasksHideOtherLayers()
		{
			var tree = new GeoTree<int, Rect>();
			tree.Add(1, new Rect(0, 0, 4, 4), layer: 0);
			tree.Add(2, new Rect(1, 1, 4, 4), layer: 3);

			var all = new Rect(0, 0, 10, 10);
			Assert.Equal(new[] { 1, 2 }, tree.FindIntersectsWith(all).Select(g => g.Object).OrderBy(i => i));
			// The mask 1 << 3 selects layer 3 alone, hiding item 1 on layer 0.
			Assert.Equal(new[] { 2 }, tree.FindIntersectsWith(all, 1u << 3).Select(g => g.Object));
			// Layer 32 falls outside the 32-bit mask and is refused.
			Assert.Throws<ArgumentOutOfRangeException>(() => tree.Add(3, all, layer: 32));
		}

		[Fact]
		public void APolygonContainsPointsInsideItsArmsButNotInItsNotch()
		{
			// An L shape: the notch at the top right is outside.
			var poly = new Polygon(
				new Vector2D(0, 0), new Vector2D(4, 0), new Vector2D(4, 2),
				new Vector2D(2, 2), new Vector2D(2, 4), new Vector2D(0, 4));

			Assert.True(poly.Contains(new Vector2D(1, 1)));
			Assert.True(poly.Contains(new Vector2D(3, 1)));
			Assert.True(poly.Contains(new Vector2D(1, 3)));
			// (3, 3) lies in the missing top-right square, outside both arms.
			Assert.False(poly.Contains(new Vector2D(3, 3)));
			Assert.False(poly.Contains(new Vector2D(5, 1)));
		}

		[Fact]
		public void ARectCutsALineIntoTheSegmentInsideIt()
		{
			var rect = new Rect(0, 0, 10, 4);

			// A horizontal line at y 2 crosses the 10-wide rectangle, giving a segment from x 0 to
			// x 10; Min and Max allow either endpoint order.
			Segment? cut = rect.FindIntersection(new Line(new Vector2D(-5, 2), new Vector2D(15, 2)));

			Assert.True(cut.HasValue);
			Assert.Equal(0f, Math.Min(cut.Value.Point1.X, cut.Value.Point2.X), 3);
			Assert.Equal(10f, Math.Max(cut.Value.Point1.X, cut.Value.Point2.X), 3);
			// A line at y 6 passes above the rectangle, whose top edge is at y 4.
			Assert.False(rect.IntersectsWith(new Line(new Vector2D(0, 6), new Vector2D(1, 6))));
		}
	}
}
