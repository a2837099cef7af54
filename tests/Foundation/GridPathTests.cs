using System;
using System.Collections.ObjectModel;
using Halfling.Geometry;
using Halfling.Pathfinding;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class GridPathTests
	{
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
			Assert.Equal(1f + (float)Math.Sqrt(2), path.CurrentLength, 4);
			Assert.True(path.IsFinished);
		}

		[Fact]
		public void AskingForANodePastTheEndThrows()
		{
			IPath<IntVector2D> path = MakePath(new IntVector2D(3, 3));

			Assert.True(path.IsFinished);
			Assert.Throws<InvalidOperationException>(() => path.GetNextNode());
		}
	}
}
