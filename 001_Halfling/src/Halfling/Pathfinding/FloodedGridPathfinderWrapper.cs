/*
 * Wraps another grid pathfinder and answers single-target queries with null, without calling it,
 * when a flood-fill grid shows the start and end cells lie in different filled areas.
 * FindShortestPath and FindShortestDistance run CheckPathExists first, while the two enumerating
 * queries pass straight through. DidReachMaxIterations is cleared at the start of each call and
 * copied from the inner pathfinder once it finishes.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Pathfinding
{
  /// <summary>
  /// A good CPU/RAM-heavy improvement wrapper. Instead of trying to pathfind in every case, it first
  /// does a bucket flood fill, figures out if a path is even possible, and only pathfinds if there's
  /// a chance to succeed.
  /// </summary>
  public class FloodedGridPathfinderWrapper : IPathfinder<IntVector2D>
  {
    private readonly IPathfinder<IntVector2D> _pathfinder;
    /// <summary>
    /// Holds one flood id per cell, where cells sharing a nonzero id count as connected and id 0
    /// connects to nothing.
    /// </summary>
    private readonly Fast2DArray<ushort> _flood;

    public bool DidReachMaxIterations { get; private set; }

    public FloodedGridPathfinderWrapper(Fast2DArray<ushort> floodGrid, IPathfinder<IntVector2D> pathfinder)
    {
      _flood = floodGrid;
      _pathfinder = pathfinder;
    }

    public IPath<IntVector2D> FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations = Int32.MaxValue)
    {
      // Cleared first so that an early null return does not carry the limit flag over from an
      // earlier call.
      DidReachMaxIterations = false;
      if (!CheckPathExists(start, end))
        return null;

      var ret = _pathfinder.FindShortestPath(start, end, maxIterations);
      DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
      return ret;
    }

    public float? FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations)
    {
      DidReachMaxIterations = false;
      if (!CheckPathExists(start, end))
        return null;

      var ret = _pathfinder.FindShortestDistance(start, end, maxIterations);
      DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
      return ret;
    }

    public IEnumerable<IPath<IntVector2D>> FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
    {
      DidReachMaxIterations = false;
      foreach (var ret in _pathfinder.FindAllShortestPaths(start, returnOnly, maxIterations))
      {
        yield return ret;
      }
      // This line runs only after the caller enumerates to the end, so stopping early leaves the
      // flag false.
      DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
    }

    public IEnumerable<NodeDistancePair<IntVector2D>> FindAllShortestDistances(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
    {
      DidReachMaxIterations = false;
      foreach (var ret in _pathfinder.FindAllShortestDistances(start, returnOnly, maxIterations))
      {
        yield return ret;
      }
      DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
    }

    public bool CheckPathExists(IntVector2D start, IntVector2D end)
    {
      // Identical cells pass without reading the grid. For example, start id 3 and end id 3 give
      // true, while start id 0 gives false even when the end is also 0.
      return start == end || (_flood[start.X, start.Y] != 0 && _flood[start.X, start.Y] == _flood[end.X, end.Y]);
    }
  }
}
