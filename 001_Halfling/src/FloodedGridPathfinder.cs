/*
 * Wraps another grid pathfinder and uses a precomputed flood grid of region labels to skip
 * searches whose end point lies in a different region from the start. Each single-target call
 * first runs CheckPathExists; if the two cells do not share a nonzero label, it returns null
 * without calling the inner pathfinder. Otherwise the call is forwarded, and DidReachMaxIterations
 * is copied from the inner pathfinder afterwards. The multi-target enumerations skip the flood
 * check and forward every result.
 */
using Halfling.Mathematics;
using Halfling.Performance;
using Halfling.Utils;
using System.Collections.Generic;
using Halfling.Geometry;

using System;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// Wrapper around an actual pathfinder that uses a flood grid to (hopefully) avoid searching the entire map
    /// when the end point is unreachable. This is usually the case with games that use randomly generated terrain.
    /// </summary>
    public partial class FloodedGridPathfinderWrapper
    {
        /// <summary>
        /// Indexed as [x, y] by cell coordinates; cells with equal nonzero values count as mutually
        /// reachable.
        /// </summary>
        private readonly Fast2DArray<ushort> _flood;
        private readonly IPathfinder<IntVector2D> _pathfinder;

        public FloodedGridPathfinderWrapper(Fast2DArray<ushort> floodGrid, IPathfinder<IntVector2D> pathfinder)
        {
            _flood = floodGrid;
            _pathfinder = pathfinder;
        }

        public IPath<IntVector2D> FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations = int.MaxValue)
        {
            // Cleared first so that an early null return does not report a limit hit by an earlier
            // call.
            DidReachMaxIterations = false;
            if (!CheckPathExists(start, end))
            {
                return null;
            }

            IPath<IntVector2D> ret = _pathfinder.FindShortestPath(start, end, maxIterations);
            // Read after the search so the flag describes this call only.
            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
            return ret;
        }
        
        public float? FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations)
        {
            DidReachMaxIterations = false;
            if (!CheckPathExists(start, end))
            {
                return null;
            }

            var ret = _pathfinder.FindShortestDistance(start, end, maxIterations);
            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
            return ret;
        }
        
        public IEnumerable<IPath<IntVector2D>> FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
        {
            DidReachMaxIterations = false;
            // Being an iterator, none of this body runs until enumeration starts, so the flag is
            // reset then, not at the call.
            foreach (var ret in _pathfinder.FindAllShortestPaths(start, returnOnly, maxIterations))
            {
                yield return ret;
            }
            // Only reached if the caller enumerates to the end; stopping early leaves the flag
            // false.
            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
        }

        public IEnumerable<(IntVector2D end, float cost)> FindAllShortestDistances (IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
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
            // Identical points always succeed, even on a zero label. Example: start label 3 and
            // end label 3 gives true; start label 3 and end label 5 gives false; a start label of
            // 0 gives false for any other end.
            return start == end || (_flood[start.X, start.Y] != 0 && _flood[start.X, start.Y] == _flood[end.X, end.Y]);
        }
    }
}
