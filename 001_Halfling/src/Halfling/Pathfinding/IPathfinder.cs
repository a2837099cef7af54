/*
 * Pathfinding contract over nodes. It finds the shortest path or distance between two nodes, or
 * all of them from a start node, optionally filtered by a predicate. Every method caps iterations,
 * defaulting to Int32.MaxValue.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
	public interface IPathfinder<TNode>
	{
		/// <summary>
		/// Exposes whether the iteration cap was reached.
		/// </summary>
		bool DidReachMaxIterations { get; }

		IPath<TNode> FindShortestPath(TNode start, TNode end, Int32 maxIterations = Int32.MaxValue);
		Nullable<Single> FindShortestDistance(TNode start, TNode end, Int32 maxIterations = Int32.MaxValue);
		IEnumerable<IPath<TNode>> FindAllShortestPaths(TNode start, Predicate<TNode> returnOnly = null, Int32 maxIterations = Int32.MaxValue);
		IEnumerable<NodeDistancePair<TNode>> FindAllShortestDistances(TNode start, Predicate<TNode> returnOnly = null, Int32 maxIterations = Int32.MaxValue);
	}
}
