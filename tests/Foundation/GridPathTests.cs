/*
 * Tests of grid paths and grid searches: a completed path walked node by node, shortest distances
 * found by A* first to one cell and then to a whole row, and flood-fill region labels on a grid
 * with more cells than 16 bits can number.
 */
using System;
using System.Collections.ObjectModel;
using Halfling.Geometry;
using Halfling.Pathfinding;
using Halfling.Performance;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class GridPathTests
	{
		/// <summary>
		/// Wraps the cells in a CompletedGridPath with a length argument of 0; the test below shows
		/// the first cell is where the walk starts, so GetNextNode returns the second cell first.
		/// </summary>
		private static IPath<IntVector2D> MakePath(params IntVector2D[] cells)
		{
			return new CompletedGridPath(0f, new ReadOnlyCollection<IntVector2D>(cells));
		}

		[Fact]
		public void WalkingAPathAddsTheStraightAndDiagonalStepLengths()
		{
			IPath<IntVector2D> path = MakePath(new IntVector2D(0, 0), new IntVector2D(1, 0), new IntVector2D(2, 1));

			Assert.Equal(new IntVector2D(1, 0), path.GetNextNode());
			Assert.Equal(1f, path.CurrentLength, 4);
			Assert.False(path.IsFinished);

			Assert.Equal(new IntVector2D(2, 1), path.GetNextNode());
			// The step from (1,0) to (2,1) moves one cell on each axis, so it adds √2 and the
			// total is about 2.4142, checked to 4 decimals.
			Assert.Equal(1f + (float)Math.Sqrt(2), path.CurrentLength, 4);
			Assert.True(path.IsFinished);
		}

		[Fact]
		public void AskingForANodePastTheEndThrows()
		{
			IPath<IntVector2D> path = MakePath(new IntVector2D(3, 3));

			// A one-cell path already stands at its end, so no next node exists.
			Assert.True(path.IsFinished);
			Assert.Throws<InvalidOperationException>(() => path.GetNextNode());
		}

		[Fact]
		public void ACachedSearchToANewAreaFindsItsNearestCell()
		{
			// Row 1 is open; row 0 only at x = 0 and x = 6.
			var passable = new Fast2DArray<bool>(7, 2);
			for (int x = 0; x < 7; x++)
				passable[x, 1] = true;
			passable[0, 0] = passable[6, 0] = true;
			var pathfinder = new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(passable, false), false);
			var start = new IntRect(new IntVector2D(1, 1), IntVector2D.One);

			// The expected 6 is five steps along row 1 to (6,1) and one step up into the open cell
			// (6,0).
			Assert.Equal(6f, pathfinder.FindShortestDistance(start, new IntRect(new IntVector2D(6, 0), IntVector2D.One)).Value, 3);
			// The same pathfinder searches again, now to all of row 0; the nearest open cell is
			// (0,0), reached in 2 steps through (0,1).
			Assert.Equal(2f, pathfinder.FindShortestDistance(start, new IntRect(0, 0, 7, 1)).Value, 3);
		}

		[Fact]
		public void FloodGridsOfMoreThan65535CellsKeepSeparateRegionsApart()
		{
			// 256 × 257 = 65792 cells, more than 65535; the two passable pairs sit in the top and
			// bottom rows, with 255 blocked rows between them.
			var passable = new Fast2DArray<bool>(256, 257);
			passable[0, 0] = passable[1, 0] = true;
			passable[0, 256] = passable[1, 256] = true;

			var flood = GridTools.CreateFloodGrid(GridTools.CreateAdjacencyGrid(passable, false), false);

			Assert.NotEqual(0, flood[0, 256]);
			Assert.NotEqual(flood[0, 0], flood[0, 256]);
		}
	}
}
