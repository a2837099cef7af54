using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Serialization.ObjectText;
using Halfling.Extensions;

namespace Halfling.Pathfinding
{
	public partial class FloodedGridPathfinderWrapper
	{
		public FloodedGridPathfinderWrapper(Fast2DArray<ushort> floodGrid, IPathfinder<IntVector2D> pathfinder)
		{
			_flood = floodGrid;
			_pathfinder = pathfinder;
		}

		/// <summary>
		/// Finds the shortest path from the start to end. If there is none, null is returned.
		/// </summary>
		public IPath<IntVector2D> FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations = int.MaxValue)
		{
			DidReachMaxIterations = false;

			if (!CheckPathExists(start, end))
				return null; // Does not exist.
			else
			{
				var val = _pathfinder.FindShortestPath(start, end, maxIterations);
				DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
				return val;
			}
		}

		public float? FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations)
		{
			DidReachMaxIterations = false;

			if (!CheckPathExists(start, end))
				return null; // Does not exist.
			else
			{
				var val = _pathfinder.FindShortestDistance(start, end, maxIterations);
				DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
				return val;
			}
		}

		public IEnumerable<IPath<IntVector2D>> FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
		{
			DidReachMaxIterations = false;

			foreach (var path in _pathfinder.FindAllShortestPaths(start, returnOnly, maxIterations))
				yield return path;

			DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
		}

		public IEnumerable<(IntVector2D, float)> FindAllShortestDistances(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
		{
			DidReachMaxIterations = false;

			foreach (var pair in _pathfinder.FindAllShortestDistances(start, returnOnly, maxIterations))
				yield return pair;

			DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
		}

		#region Member Functions

		/// <summary>
		/// Returns true if there is a path from the start to the end. False if there is no path.
		/// </summary>
		public bool CheckPathExists(IntVector2D start, IntVector2D end)
		{
			if (start == end)
				return true;
			else
			{
				// We don't account for wrapping since we assume there's at
				// least a 1 block wide empty barrier around the 'edge'.
				return _flood[start.X, start.Y] != 0 && _flood[start.X, start.Y] == _flood[end.X, end.Y];
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The flood grid. (x, y) = (column, row).
		/// </summary>
		private Fast2DArray<ushort> _flood;

		/// <summary>
		/// The pathfinder.
		/// </summary>
		private IPathfinder<IntVector2D> _pathfinder;

		#endregion
	}
}
