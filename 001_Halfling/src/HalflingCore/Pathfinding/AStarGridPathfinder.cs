using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Pooling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// Implements an efficient pathfinder based on the A* algorithm on a rectilinear grid, optionally with diagonal adjacency.
    /// </summary>
    public partial class AStarGridPathfinder : IPathfinder<IntVector2D>
    {
        #region Public Methods

        /// <summary>
        /// Resets the contents and state for this instance, so that it may be safely used to calculate paths for a new grid.
        /// </summary>
        /// <param name="adjacency"></param>
        /// <param name="diagonalsAllowed"></param>
        public void Reset(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed)
        {
            if (adjacency == null)
                throw new ArgumentNullException("adjacency");

            if ((object)adjacency != (object)_adjacency ||
                diagonalsAllowed != _diagonalsAllowed)
            {
                _costs = null;
                _adjacency = adjacency;
                _diagonalsAllowed = diagonalsAllowed;

                ClearCache();
            }
        }

        /// <summary>
        /// Resets the contents and state for this instance, so that it may be safely used to calculate paths for a new grid.
        /// </summary>
        /// <param name="costs"></param>
        public void Reset(Fast3DArray<float> costs)
        {
            if (costs == null)
                throw new ArgumentNullException("costs");

            if (costs.Width != 4 && costs.Width != 8)
                throw new ArgumentException("The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.", "costs");

            if ((object)costs != (object)_costs)
            {
                _adjacency = null;
                _costs = costs;
                _diagonalsAllowed = costs.Width == 8;

                ClearCache();
            }
        }

        IPath<IntVector2D> IPathfinder<IntVector2D>.FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations)
        {
            return FindShortestPath(start, end, maxIterations);
        }

        /// <summary>
        /// Finds the shortest path between the two specified points in the grid
        /// with a rectilinear distance heuristic.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="maxIterations">
        /// The maximum number of iterations of the main pathfinding loop to perform
        /// before returning null.  If specified, the pathfinding operation will
        /// be aborted if no valid path was found with this many iterations.
        /// </param>
        /// <returns>
        /// The shortest path between start and end as determined by the algorithm,
        /// or else null if no path was found.
        /// </returns>
        public virtual CompletedGridPath FindShortestPath(
            IntVector2D start,
            IntVector2D end,
            int maxIterations = int.MaxValue)
        {
            return FindShortestPath(
                new IntRect(start, IntVector2D.One),
                new IntRect(end, IntVector2D.One),
                maxIterations);
        }

        /// <summary>
        /// Finds the shortest path between the two specified rectangular regions in the grid
        /// with a rectilinear distance heuristic.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="maxIterations">
        /// The maximum number of iterations of the main pathfinding loop to perform
        /// before returning null.  If specified, the pathfinding operation will
        /// be aborted if no valid path was found with this many iterations.
        /// </param>
        /// <returns></returns>
        public virtual CompletedGridPath FindShortestPath(IntRect start, IntRect end, int maxIterations = int.MaxValue)
        {
            var cellPair = FindCellDistancePair(start, end, maxIterations);
            if (cellPair == null)
                return null;
            var retPath = ReconstructPath(start, cellPair.Value.Cell, cellPair.Value.Distance);
            return retPath;
        }

        /// <summary>
        /// Finds the shortest distance between the two specified cells in the grid
        /// with a rectilinear distance heuristic.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="maxIterations">
        /// The maximum number of iterations of the main pathfinding loop to perform
        /// before returning null.  If specified, the pathfinding operation will
        /// be aborted if no valid path was found with this many iterations.
        /// </param>
        /// <returns>
        /// The distance of the shortest path between start and end as determined by the algorithm,
        /// or else null if no path was found.
        /// </returns>
        public virtual float? FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations = int.MaxValue)
        {
            return FindShortestDistance(
                new IntRect(start, IntVector2D.One),
                new IntRect(end, IntVector2D.One),
                maxIterations);
        }

        /// <summary>
        /// Finds the shortest distance between the two specified rectangular regions in the grid
        /// with a rectilinear distance heuristic.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="maxIterations">
        /// The maximum number of iterations of the main pathfinding loop to perform
        /// before returning null.  If specified, the pathfinding operation will
        /// be aborted if no valid path was found with this many iterations.
        /// </param>
        /// <returns></returns>
        public virtual float? FindShortestDistance(IntRect start, IntRect end, int maxIterations = int.MaxValue)
        {
            var cellPair = FindCellDistancePair(start, end, maxIterations);
            if (cellPair == null)
                return null;
            return cellPair.Value.Distance;
        }

        IEnumerable<IPath<IntVector2D>> IPathfinder<IntVector2D>.FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
        {
            return FindAllShortestPaths(start, returnOnly, maxIterations);
        }

        /// <summary>
        /// Finds all of the shortest paths from the specified origin with a rectilinear distance heuristic within the specified restrictions.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public virtual IEnumerable<CompletedGridPath> FindAllShortestPaths(
            IntVector2D start,
            Predicate<IntVector2D> returnOnly = null,
            int maxIterations = int.MaxValue)
        {
            return FindAllShortestPaths(
                new IntRect(start, IntVector2D.One),
                returnOnly,
                maxIterations);        
        }

        /// <summary>
        /// Finds all of the shortest paths from the specified origin with a rectilinear distance heuristic within the specified restrictions.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public virtual IEnumerable<CompletedGridPath> FindAllShortestPaths(
            IntRect start,
            Predicate<IntVector2D> returnOnly = null,
            int maxIterations = int.MaxValue)
        {
            foreach (var cellPair in FindAllNodeDistancePairs(start, returnOnly, maxIterations))
            {
                var retPath = ReconstructPath(start, cellPair.Cell, cellPair.Distance);
                yield return retPath;
            }
        }

        /// <summary>
        /// Finds the shortest distance to all cells from the specified origin with a rectilinear distance heuristic within the specified restrictions.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="returnOnly"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public virtual IEnumerable<(IntVector2D Cell, float Distance)> FindAllShortestDistances(
            IntVector2D start,
            Predicate<IntVector2D> returnOnly = null,
            int maxIterations = int.MaxValue)
        {
            return FindAllNodeDistancePairs(new IntRect(start, IntVector2D.One), returnOnly, maxIterations);
        }

        /// <summary>
        /// Finds the shortest distance to all cells from the specified origin with a rectilinear distance heuristic within the specified restrictions.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="returnOnly"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        public virtual IEnumerable<(IntVector2D Cell, float Distance)> FindAllShortestDistances(
            IntRect start,
            Predicate<IntVector2D> returnOnly = null,
            int maxIterations = int.MaxValue)
        {
            return FindAllNodeDistancePairs(start, returnOnly, maxIterations);
        }

        /// <summary>
        /// Clears any data that was cached by previous operations.
        /// </summary>
        public void ClearCache()
        {
            _closed.Clear();
            _openQueue.Clear();
            _distancesFromStart.Clear();
            _cameFrom.Clear();
            _prevStart = null;
            _prevEnd = null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Finds the cell and distance pair for the shortest path between the two
        /// specified rectangular regions in the grid with a rectilinear distance
        /// heuristic.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="maxIterations">
        /// The maximum number of iterations of the main pathfinding loop to perform
        /// before returning null.  If specified, the pathfinding operation will
        /// be aborted if no valid path was found with this many iterations.
        /// </param>
        /// <returns></returns>
        protected virtual (IntVector2D Cell, float Distance)? FindCellDistancePair(IntRect start, IntRect end, int maxIterations)
        {
            DidReachMaxIterations = false;

            if (!EnableCaching || (!_prevStart.HasValue || start != _prevStart.Value))
            {
                _closed.Clear();
                _openQueue.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _prevEnd = end;

                for (int i = start.Left; i < start.Right; ++i)
                {
                    for (int j = start.Top; j < start.Bottom; ++j)
                    {
                        var fillPos = new IntVector2D(i, j);
                        _openQueue.Enqueue(fillPos, EstimateDistanceBetween(start, fillPos, end));
                        _distancesFromStart[fillPos.X + XOffset, fillPos.Y + YOffset] = 0;
                    }
                }
            }
            else
            {
                // Start is the same as that of the last run.
                // There is overlap in the paths so we merely need to extend search
                // for any nodes along the end rect that have been closed.

                IntVector2D? closedNode = null;
                float closedNodeDist = float.MaxValue;
                for (int x = end.Left; x < end.Right; ++x)
                {
                    for (int y = end.Top; y < end.Bottom; ++y)
                    {
                        var point = new IntVector2D(x, y);
                        if (_closed[point.X + XOffset, point.Y + YOffset])
                        {
                            float distFromStart = _distancesFromStart[point.X + XOffset, point.Y + YOffset];
                            if (closedNode == null || distFromStart < closedNodeDist)
                            {
                                closedNode = point;
                                closedNodeDist = distFromStart;
                            }
                        }
                    }
                }
                if (closedNode != null)
                {
                    // Path already exists at least partially, so we merely need to
                    // reverse it to complete it.
                    return (closedNode.Value, closedNodeDist);
                }

                // If end has moved, we need to update all relevant node distances, or
                // else we'll end up with an inconsistent heap with probably a bunch
                // of dead nodes.
                if (!_prevEnd.HasValue || _prevEnd.Value != end)
                {
                    _openQueue.UpdateAllDistances(this, start, end,
                        (pth, s, e, cell) =>
                        {
                            float newDist = pth.EstimateDistanceBetween(s, cell, e);
                            float totalNewDist = newDist + pth._distancesFromStart[cell.X + pth.XOffset, cell.Y + pth.YOffset];
                            return totalNewDist;
                        });

                    _prevEnd = end;
                }
            }

            for (int iterationCount = 0, iterations = maxIterations; iterationCount < iterations && _openQueue.Count > 0; ++iterationCount)
            {
                var cur = _openQueue.Dequeue(out var totalEstimatedDistance);
                _closed[cur.X + XOffset, cur.Y + YOffset] = true;

                if (_adjacency != null)
                {
                    var adj = _adjacency[cur.X + XOffset, cur.Y + YOffset];

                    if ((adj & AdjacencyFlags.Top) != 0)
                        HandleAdjacentNode(start, cur, 0, -1, end, StraightCost);
                    if ((adj & AdjacencyFlags.Left) != 0)
                        HandleAdjacentNode(start, cur, -1, 0, end, StraightCost);
                    if ((adj & AdjacencyFlags.Right) != 0)
                        HandleAdjacentNode(start, cur, 1, 0, end, StraightCost);
                    if ((adj & AdjacencyFlags.Bottom) != 0)
                        HandleAdjacentNode(start, cur, 0, 1, end, StraightCost);

                    if (_diagonalsAllowed)
                    {
                        if ((adj & AdjacencyFlags.TopLeft) != 0)
                            HandleAdjacentNode(start, cur, -1, -1, end, DiagonalCost);
                        if ((adj & AdjacencyFlags.TopRight) != 0)
                            HandleAdjacentNode(start, cur, 1, -1, end, DiagonalCost);
                        if ((adj & AdjacencyFlags.BottomLeft) != 0)
                            HandleAdjacentNode(start, cur, -1, 1, end, DiagonalCost);
                        if ((adj & AdjacencyFlags.BottomRight) != 0)
                            HandleAdjacentNode(start, cur, 1, 1, end, DiagonalCost);
                    }
                }
                else
                {
                    var x = (int)(cur.X + XOffset);
                    var y = (int)(cur.Y + YOffset);

                    var tc = _costs[0, x, y];
                    var lc = _costs[1, x, y];
                    var rc = _costs[2, x, y];
                    var bc = _costs[3, x, y];
                    if (!float.IsPositiveInfinity(tc))
                        HandleAdjacentNode(start, cur, 0, -1, end, tc);
                    if (!float.IsPositiveInfinity(lc))
                        HandleAdjacentNode(start, cur, -1, 0, end, lc);
                    if (!float.IsPositiveInfinity(rc))
                        HandleAdjacentNode(start, cur, 1, 0, end, rc);
                    if (!float.IsPositiveInfinity(bc))
                        HandleAdjacentNode(start, cur, 0, 1, end, bc);

                    if (_diagonalsAllowed)
                    {
                        var tlc = _costs[4, x, y];
                        var trc = _costs[5, x, y];
                        var blc = _costs[6, x, y];
                        var brc = _costs[7, x, y];
                        if (!float.IsPositiveInfinity(tlc))
                            HandleAdjacentNode(start, cur, -1, -1, end, tlc);
                        if (!float.IsPositiveInfinity(trc))
                            HandleAdjacentNode(start, cur, 1, -1, end, trc);
                        if (!float.IsPositiveInfinity(blc))
                            HandleAdjacentNode(start, cur, -1, 1, end, blc);
                        if (!float.IsPositiveInfinity(brc))
                            HandleAdjacentNode(start, cur, 1, 1, end, brc);
                    }
                }

                if (end.Contains(cur))
                {
                    // Path has ended; return.
                    return (cur, totalEstimatedDistance);
                }
            }

            DidReachMaxIterations = _openQueue.Count > 0;

            return null;
        }

        /// <summary>
        /// Finds all of the cells in all shortest paths to all nodes from the specifed start using the A* algorithm.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="returnOnly"></param>
        /// <param name="maxIterations"></param>
        /// <returns></returns>
        protected virtual IEnumerable<(IntVector2D Cell, float Distance)> FindAllNodeDistancePairs(
            IntRect start,
            Predicate<IntVector2D> returnOnly,
            int maxIterations)
        {
            DidReachMaxIterations = false;

            _closed.Clear();
            _openQueue.Clear();
            _distancesFromStart.Clear();
            _cameFrom.Clear();

            _prevStart = start;
            _prevEnd = null;

            for (int i = start.Top; i < start.Bottom; ++i)
            {
                for (int j = start.Left; j < start.Right; ++j)
                {
                    var fillPos = new IntVector2D(j, i);
                    _openQueue.Enqueue(fillPos, 0);
                    _distancesFromStart[fillPos.X + XOffset, fillPos.Y + YOffset] = 0;
                }
            }

            for (int iterationCount = 0, iterations = maxIterations; iterationCount < iterations && _openQueue.Count > 0; ++iterationCount)
            {
                var cur = _openQueue.Dequeue(out var totalEstimatedDistance);
                _closed[cur.X + XOffset, cur.Y + YOffset] = true;

                if (_adjacency != null)
                {
                    var adj = _adjacency[cur.X + XOffset, cur.Y + YOffset];

                    if ((adj & AdjacencyFlags.Top) != 0)
                        HandleAdjacentNode(cur, 0, -1, StraightCost);
                    if ((adj & AdjacencyFlags.Left) != 0)
                        HandleAdjacentNode(cur, -1, 0, StraightCost);
                    if ((adj & AdjacencyFlags.Right) != 0)
                        HandleAdjacentNode(cur, 1, 0, StraightCost);
                    if ((adj & AdjacencyFlags.Bottom) != 0)
                        HandleAdjacentNode(cur, 0, 1, StraightCost);

                    if (_diagonalsAllowed)
                    {
                        if ((adj & AdjacencyFlags.TopLeft) != 0)
                            HandleAdjacentNode(cur, -1, -1, DiagonalCost);
                        if ((adj & AdjacencyFlags.TopRight) != 0)
                            HandleAdjacentNode(cur, 1, -1, DiagonalCost);
                        if ((adj & AdjacencyFlags.BottomLeft) != 0)
                            HandleAdjacentNode(cur, -1, 1, DiagonalCost);
                        if ((adj & AdjacencyFlags.BottomRight) != 0)
                            HandleAdjacentNode(cur, 1, 1, DiagonalCost);
                    }
                }
                else
                {
                    var x = (int)(cur.X + XOffset);
                    var y = (int)(cur.Y + YOffset);

                    var tc = _costs[0, x, y];
                    var lc = _costs[1, x, y];
                    var rc = _costs[2, x, y];
                    var bc = _costs[3, x, y];
                    if (!float.IsPositiveInfinity(tc))
                        HandleAdjacentNode(cur, 0, -1, tc);
                    if (!float.IsPositiveInfinity(lc))
                        HandleAdjacentNode(cur, -1, 0, lc);
                    if (!float.IsPositiveInfinity(rc))
                        HandleAdjacentNode(cur, 1, 0, rc);
                    if (!float.IsPositiveInfinity(bc))
                        HandleAdjacentNode(cur, 0, 1, bc);

                    if (_diagonalsAllowed)
                    {
                        var tlc = _costs[4, x, y];
                        var trc = _costs[5, x, y];
                        var blc = _costs[6, x, y];
                        var brc = _costs[7, x, y];
                        if (!float.IsPositiveInfinity(tlc))
                            HandleAdjacentNode(cur, -1, -1, tlc);
                        if (!float.IsPositiveInfinity(trc))
                            HandleAdjacentNode(cur, 1, -1, trc);
                        if (!float.IsPositiveInfinity(blc))
                            HandleAdjacentNode(cur, -1, 1, blc);
                        if (!float.IsPositiveInfinity(brc))
                            HandleAdjacentNode(cur, 1, 1, brc);
                    }
                }

                if (returnOnly == null || returnOnly(cur))
                {
                    // Cell is eligible for path reconstruction; return.
                    yield return (cur, totalEstimatedDistance);
                }
            }

            DidReachMaxIterations = _openQueue.Count > 0;
        }

        private void HandleAdjacentNode(IntRect start, IntVector2D cur, int xChange, int yChange, IntRect end, float dist)
        {
            var adj = new IntVector2D(cur.X + xChange, cur.Y + yChange);
            if (_closed[adj.X + XOffset, adj.Y + YOffset])
                return;

            float distFromCur = _distancesFromStart[cur.X + XOffset, cur.Y + YOffset] + dist;

            if (!_openQueue.ContainsPoint(adj))
            {
                float estimatedDist = EstimateDistanceBetween(start, adj, end);
                float totalDist = estimatedDist + distFromCur;
                _openQueue.Enqueue(adj, totalDist);
                _distancesFromStart[adj.X + XOffset, adj.Y + YOffset] = distFromCur;
                _cameFrom[adj.X + XOffset, adj.Y + YOffset] = cur;
                return;
            }

            if (distFromCur < _distancesFromStart[adj.X + XOffset, adj.Y + YOffset])
            {
                float estimatedDist = EstimateDistanceBetween(start, adj, end);
                float totalDist = estimatedDist + distFromCur;
                _openQueue.UpdateDistance(adj, totalDist);
                _distancesFromStart[adj.X + XOffset, adj.Y + YOffset] = distFromCur;
                _cameFrom[adj.X + XOffset, adj.Y + YOffset] = cur;
                return;
            }
        }

        private void HandleAdjacentNode(IntVector2D cur, int xChange, int yChange, float dist)
        {
            var adj = new IntVector2D(cur.X + xChange, cur.Y + yChange);
            if (_closed[adj.X + XOffset, adj.Y + YOffset])
                return;

            float distFromCur = _distancesFromStart[cur.X + XOffset, cur.Y + YOffset] + dist;

            if (!_openQueue.ContainsPoint(adj))
            {
                _openQueue.Enqueue(adj, distFromCur);
                _distancesFromStart[adj.X + XOffset, adj.Y + YOffset] = distFromCur;
                _cameFrom[adj.X + XOffset, adj.Y + YOffset] = cur;
                return;
            }

            if (distFromCur < _distancesFromStart[adj.X + XOffset, adj.Y + YOffset])
            {
                _openQueue.UpdateDistance(adj, distFromCur);
                _distancesFromStart[adj.X + XOffset, adj.Y + YOffset] = distFromCur;
                _cameFrom[adj.X + XOffset, adj.Y + YOffset] = cur;
                return;
            }
        }

        /// <summary>
        /// Estimates the distance from the specified cell within the start region
        /// to the cell at "end", under the assumption that the heuristic distance
        /// is rectilinear.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="cur"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        protected virtual float EstimateDistanceBetween(IntRect start, IntVector2D cur, IntRect end)
        {
            float distForward = GridTools.CalcGridDistanceBetween(cur, end, _diagonalsAllowed, StraightCost, DiagonalCost);
            if (CrossFactor.Equals(0))
            {
                return distForward * HeuristicFactor;
            }
            else
            {
                // Compute cross-product to find straight line between start and end and
                // calculate difference from proposed path.

                // Map the given coords to the end rect.
                int dxc;
                if (cur.X < end.Left)
                    dxc = cur.X - end.Left;
                else if (cur.X >= end.Right)
                    dxc = cur.X - (end.Right - 1);
                else
                    dxc = 0;
                int dyc;
                if (cur.Y < end.Top)
                    dyc = cur.Y - end.Top;
                else if (cur.Y >= end.Bottom)
                    dyc = cur.Y - (end.Bottom - 1);
                else
                    dyc = 0;
                
                // Map the start rect to the end rect.
                int dxs;
                if (start.Right <= end.Left)
                    dxs = start.Right - 1 - end.Left;
                else if (start.Left >= end.Right)
                    dxs = start.Left - (end.Right - 1);
                else
                    dxs = 0;
                int dys;
                if (start.Bottom <= end.Top)
                    dys = start.Bottom - 1 - end.Top;
                else if (start.Top >= end.Bottom)
                    dys = start.Top - (end.Bottom - 1);
                else
                    dys = 0;

                int deltaCross = Mathx.Abs(dxc * dys - dxs * dyc);

                return distForward * HeuristicFactor + deltaCross * CrossFactor;
            }
        }

        private CompletedGridPath ReconstructPath(IntRect start, IntVector2D end, float totalLength)
        {
            using (var path = TempList<IntVector2D>.Alloc())
            {
                path.Add(end);
                var cur = end;
                while (!start.Contains(cur))
                {
                    cur = _cameFrom[cur.X + XOffset, cur.Y + YOffset];
                    path.Add(cur);
                }

                var retPath = CompletedGridPath.Alloc();
                retPath.Path.Capacity = Mathx.Max(retPath.Path.Capacity, path.Count);
                for (int i = path.Count - 1; i >= 0; --i)
                {
                    retPath.Path.Add(path[i]);
                }
                retPath.TotalLength = totalLength;

                return retPath;
            }
        }
        
        #endregion

        #region Private Classes

        private partial class OpenNode
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool CompareLessThan(OpenNode node1, OpenNode node2) => node1.TotalEstimatedCost < node2.TotalEstimatedCost;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool CompareGreaterThan(OpenNode node1, OpenNode node2) => node1.TotalEstimatedCost > node2.TotalEstimatedCost;
        }

        private class OpenNodeComparer : IComparer<OpenNode>
        {
            public readonly static OpenNodeComparer Instance = new OpenNodeComparer();

            private OpenNodeComparer() { }

            public int Compare(OpenNode n1, OpenNode n2)
            {
                return n1.TotalEstimatedCost.CompareTo(n2.TotalEstimatedCost);
            }
        }

        /// <summary>
        /// Serves as a hybrid priority queue and Dictionary<IntVector2D, OpenNode> to
        /// store all of the nodes that may or may not comprise part of the shortest
        /// path between the start and end positions.  Implemented with both a binary
        /// min-heap and a regular array for fast lookup of node info by point.
        /// </summary>
        private partial class OpenNodeQueue
        {
            public int Count { get => _heapCount; }

            public OpenNodeQueue(AStarGridPathfinder pathfinder, int width, int height)
            {
                _heap = new OpenNode[64];
                _nodesByPoint = new Fast2DArray<OpenNode>(width, height);
                _unusedOpenNodes = new Queue<OpenNode>();
                _pathfinder = pathfinder;
            }

            public bool ContainsPoint(IntVector2D point)
            {
                var node = _nodesByPoint[point.X + _pathfinder.XOffset, point.Y + _pathfinder.YOffset];
                return node != null;
            }

            public void Enqueue(IntVector2D point, float totalEstimatedCost)
            {
                var node = AllocOpenNode(point, totalEstimatedCost);
                AddToHeapArray(node);
                _nodesByPoint[point.X + _pathfinder.XOffset, point.Y + _pathfinder.YOffset] = node;
            }

            public IntVector2D Dequeue(out float totalEstimatedCost)
            {
                // Min heap only allows us to dequeue by removing min at root.

                var retNode = _heap[0];
                totalEstimatedCost = retNode.TotalEstimatedCost;
                RemoveAtIndex(0);
                _nodesByPoint[retNode.Point.X + _pathfinder.XOffset, retNode.Point.Y + _pathfinder.YOffset] = null;
                ReleaseOpenNode(retNode);
                return retNode.Point;
            }

            public void UpdateDistance(IntVector2D point, float totalEstimatedDistance)
            {
                var node = _nodesByPoint[point.X + _pathfinder.XOffset, point.Y + _pathfinder.YOffset];
                RemoveAtIndex(node.HeapIndex);
                node.TotalEstimatedCost = totalEstimatedDistance;
                AddToHeapArray(node);
            }

            public void UpdateAllDistances(
                AStarGridPathfinder pathfinder,
                IntRect start,
                IntRect end,
                CellDistanceUpdater distanceFunc)
            {
                for (int i = 0; i < _heapCount; ++i)
                {
                    var node = _heap[i];
                    node.TotalEstimatedCost = distanceFunc(pathfinder, start, end, node.Point);
                }

                Array.Sort(_heap, 0, _heapCount, OpenNodeComparer.Instance);

                // Since we updated all of the indices, we have to update the reverse lookup list.
                for (int i = 0; i < _heapCount; ++i)
                {
                    _heap[i].HeapIndex = i;
                }
            }

            public void Clear()
            {
                for (int i = 0; i < _heapCount; ++i)
                {
                    var node = _heap[i];
                    _nodesByPoint[node.Point.X + _pathfinder.XOffset, node.Point.Y + _pathfinder.YOffset] = null;
                    ReleaseOpenNode(node);
                }

                Array.Clear(_heap, 0, _heapCount);
                _heapCount = 0;
            }

            private void RemoveAtIndex(int i)
            {
                _heapCount--;
                _heap[i] = _heap[_heapCount];
                _heap[i].HeapIndex = i;
                _heap[_heapCount] = null;

                // Bubble up.
                for (int pos = i; pos > 0 && pos < _heapCount;)
                {
                    int parentPos = (pos - 1) / 2;
                    if (!OpenNode.CompareLessThan(_heap[pos], _heap[parentPos]))
                        break;
                    SwapNodes(ref _heap[pos], ref _heap[parentPos]);
                    pos = parentPos;
                }

                // Bubble down.
                while (true)
                {
                    var pos = i;
                    var child2 = 2 * (i + 1);
                    var child1 = child2 - 1;
                    if (child2 < _heapCount)
                    {
                        // Bubble down to child with smallest value.
                        if (OpenNode.CompareGreaterThan(_heap[i], _heap[child1])) i = child1;
                        if (OpenNode.CompareGreaterThan(_heap[i], _heap[child2])) i = child2;
                    }
                    else if (child1 < _heapCount)
                    {
                        if (OpenNode.CompareGreaterThan(_heap[i], _heap[child1])) i = child1;
                    }
                    if (i == pos)
                        break;

                    SwapNodes(ref _heap[i], ref _heap[pos]);
                }
            }

            private void AddToHeapArray(OpenNode node)
            {
                if (_heapCount == _heap.Length)
                {
                    var newHeap = new OpenNode[_heapCount * 2];
                    _heap.CopyTo(newHeap, 0);
                    _heap = newHeap;
                }

                node.HeapIndex = _heapCount;
                _heap[_heapCount] = node;
                for (int pos = _heapCount; pos > 0;)
                {
                    int parentPos = (pos - 1) / 2;
                    var parent = _heap[parentPos];
                    if (OpenNode.CompareLessThan(node, parent))
                    {
                        SwapNodes(ref _heap[pos], ref _heap[parentPos]);
                    }
                    else
                    {
                        break;
                    }
                    pos = parentPos;
                }
                _heapCount++;
            }

            private OpenNode AllocOpenNode(IntVector2D point, float totalEstimatedCost)
            {
                if (_unusedOpenNodes.Count == 0)
                {
                    for (int i = 0; i < 64; ++i)
                    {
                        _unusedOpenNodes.Enqueue(new OpenNode());
                    }
                }

                var retNode = _unusedOpenNodes.Dequeue();
                retNode.Point = point;
                retNode.TotalEstimatedCost = totalEstimatedCost;
                return retNode;
            }

            private void ReleaseOpenNode(OpenNode openNode)
            {
                _unusedOpenNodes.Enqueue(openNode);
            }

            private static void SwapNodes(ref OpenNode n1, ref OpenNode n2)
            {
                Util.Swap(ref n1, ref n2);
                Util.Swap(ref n1.HeapIndex, ref n2.HeapIndex);
            }
        }

        #endregion
    }
}
