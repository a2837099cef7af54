using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Performance;
using Halfling.Geometry;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// Pathfinder-like class that will check for basic
    /// connectivity first and return null if there is none
    /// </summary>
    public partial class FloodedGridPathfinderWrapper
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="floodGrid"></param>
        public FloodedGridPathfinderWrapper( Fast2DArray<ushort> floodGrid, IPathfinder<IntVector2D> pathfinder )
        {
            _flood = floodGrid;
            _pathfinder = pathfinder;
        }

        /// <summary>
        /// Finds the shortest path between two pathnodes, if one exists.
        /// </summary>
        /// <param name="start">The start node.</param>
        /// <param name="end">The end node.</param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public IPath<IntVector2D> FindShortestPath( IntVector2D start, IntVector2D end, int maxIterations = Int32.MaxValue )
        {
            DidReachMaxIterations = false;

            if( !CheckPathExists( start, end ) )
            {
                return null;
            }

            IPath<IntVector2D> path = _pathfinder.FindShortestPath( start, end, maxIterations );

            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;

            return path;
        }

        /// <summary>
        /// Finds the shortest distance betweeen two pathnodes, if one exists
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public float? FindShortestDistance( IntVector2D start, IntVector2D end, int maxIterations )
        {
            DidReachMaxIterations = false;
            
            if( !CheckPathExists( start, end ) )
            {
                return null;
            }

            float? dist = _pathfinder.FindShortestDistance( start, end, maxIterations );

            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;

            return dist;
        }

        /// <summary>
        /// Finds all shortest paths from one path node to other path nodes
        /// </summary>
        /// <param name="start"></param>
        /// <param name="returnOnly"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public IEnumerable<IPath<IntVector2D>> FindAllShortestPaths( IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations )
        {
            DidReachMaxIterations = false;

            foreach( IPath<IntVector2D> p in _pathfinder.FindAllShortestPaths( start, returnOnly, maxIterations ) )
            {
                yield return p;
            }

            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
        }

        /// <summary>
        /// Finds all shortest distances from one path node to other path nodes
        /// </summary>
        /// <param name="start"></param>
        /// <param name="returnOnly"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public IEnumerable<NodeDistancePair<IntVector2D>> FindAllShortestDistances( IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations )
        {
            DidReachMaxIterations = false;

            foreach( NodeDistancePair<IntVector2D> p in _pathfinder.FindAllShortestDistances( start, returnOnly, maxIterations ) )
            {
                yield return p;
            }

            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
        }

        /// <summary>
        /// Checks for a path between two nodes on a flood grid
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public bool CheckPathExists( IntVector2D start, IntVector2D end )
        {
            return start == end || ( _flood[start.X, start.Y] != 0 && _flood[start.X, start.Y] == _flood[end.X, end.Y] );
        }
    }
}
