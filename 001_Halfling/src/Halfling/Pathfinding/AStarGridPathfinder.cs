/*
 * Finds shortest paths on a rectangular grid using A* search, or a Dijkstra-style flood when every
 * reachable cell is wanted. Moves come either from per-cell adjacency flags with fixed straight
 * and diagonal costs, or from a per-cell, per-direction cost array. Each search expands cells
 * taken from an OpenNodeQueue binary heap and records state in shared per-cell arrays indexed
 * through XOffset and YOffset: the closed flags, the distances from start and the predecessor
 * cells. ReconstructPath later walks those predecessor cells, so results depend on this state
 * staying untouched between the search and the rebuild. When caching is enabled, a later A* query
 * from the same start resumes the earlier search.
 */
using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Pooling;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Pathfinding
{
    public partial class AStarGridPathfinder : IPathfinder<IntVector2D>
    {
        /// <summary>
        /// Passing the same array instance with the same diagonal flag keeps the cached search, so
        /// ClearCache must be called after that array is edited in place. Setting _costs to null
        /// makes the adjacency array the only move source, because the search loops pick their
        /// branch by testing _adjacency against null.
        /// </summary>
        public void Reset(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed)
        {
            if (adjacency == null)
                throw new ArgumentNullException(nameof(adjacency));

            if (adjacency != _adjacency || diagonalsAllowed != _diagonalsAllowed)
            {
                _costs = null;
                _adjacency = adjacency;
                _diagonalsAllowed = diagonalsAllowed;
                ClearCache();
            }
        }
        /// <summary>
        /// The first dimension indexes direction: 0 up, 1 left, 2 right, 3 down, then 4 up-left, 5
        /// up-right, 6 down-left and 7 down-right. A positive-infinity entry blocks that move.
        /// </summary>
        public void Reset(Fast3DArray<float> costs)
        {
            if (costs == null)
                throw new ArgumentNullException(nameof(costs));
            else if (costs.Width != 4 && costs.Width != 8)
                throw new ArgumentException("The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs));

            // Only a different array instance resets the cache, so after editing the same array
            // ClearCache must be called. Clearing _adjacency makes the search loops read step
            // costs from this array.
            if (costs != _costs)
            {
                _adjacency = null;
                _costs = costs;
                // A width of 8 is the only way to enable diagonals in cost mode, because the
                // diagonal slots 4 to 7 exist only then.
                _diagonalsAllowed = costs.Width == 8;
                ClearCache();
            }
        }

        IPath<IntVector2D> IPathfinder<IntVector2D>.FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations)
        {
            return FindShortestPath(start, end, maxIterations);
        }
        /// <summary>
        /// Wraps each point in a 1x1 rectangle, so the point search behaves exactly like the
        /// rectangle overload.
        /// </summary>
        public virtual CompletedGridPath FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations = int.MaxValue)
        {
            return FindShortestPath(new IntRect(start, IntVector2D.One), new IntRect(end, IntVector2D.One), maxIterations);
        }
        /// <summary>
        /// Returns null both when the end cannot be reached and when the iteration cap stops the
        /// search. DidReachMaxIterations tells the two cases apart.
        /// </summary>
        public virtual CompletedGridPath FindShortestPath(IntRect start, IntRect end, int maxIterations = int.MaxValue)
        {
            var pair = FindCellDistancePair(start, end, maxIterations);
            if (pair == null)
                return null;

            return ReconstructPath(start, pair.Value.Cell, pair.Value.Distance);
        }

        public virtual float? FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations = int.MaxValue)
        {
            return FindShortestDistance(new IntRect(start, IntVector2D.One), new IntRect(end, IntVector2D.One), maxIterations);
        }
        public virtual float? FindShortestDistance(IntRect start, IntRect end, int maxIterations = int.MaxValue)
        {
            var pair = FindCellDistancePair(start, end, maxIterations);
            if (pair == null)
                return null;

            return pair.Value.Distance;
        }

        IEnumerable<IPath<IntVector2D>> IPathfinder<IntVector2D>.FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
        {
            return FindAllShortestPaths(start, returnOnly, maxIterations);
        }
        public virtual IEnumerable<CompletedGridPath> FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            return FindAllShortestPaths(new IntRect(start, IntVector2D.One), returnOnly, maxIterations);
        }
        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts. Each path is rebuilt from
        /// the shared predecessor array at the moment its cell is yielded, so no other search may
        /// run on this instance while the sequence is being enumerated.
        /// </summary>
        public virtual IEnumerable<CompletedGridPath> FindAllShortestPaths(IntRect start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            foreach (var pair in FindAllNodeDistancePairs(start, returnOnly, maxIterations))
            {
                var cell = pair.Cell;
                var dist = pair.Distance;

                yield return ReconstructPath(start, cell, dist);
            }
        }

        /// <summary>
        /// Yields each reached cell with its distance, in order of dequeueing from the priority
        /// queue.
        /// </summary>
        public virtual IEnumerable<(IntVector2D Cell, float Distance)> FindAllShortestDistances(IntVector2D start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            return FindAllNodeDistancePairs(new IntRect(start, IntVector2D.One), returnOnly, maxIterations);
        }
        public virtual IEnumerable<(IntVector2D Cell, float Distance)> FindAllShortestDistances(IntRect start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            return FindAllNodeDistancePairs(start, returnOnly, maxIterations);
        }

        /// <summary>
        /// Clearing the remembered start and end ensures the next FindCellDistancePair call takes
        /// the full-reset branch.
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

        /// <summary>
        /// Returns the first end cell dequeued together with its queue priority, or null. The
        /// priority combines the distance so far with the heuristic estimate.
        /// </summary>
        protected virtual (IntVector2D Cell, float Distance)? FindCellDistancePair(IntRect start, IntRect end, int maxIterations)
        {
            DidReachMaxIterations = false;
            // A new search is started unless caching is on and the start rectangle matches the
            // previous call. In that case the closed set, distances and open queue left by the
            // previous call are reused.
            if (!EnableCaching || start != _prevStart)
            {
                _closed.Clear();
                _openQueue.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _prevEnd = end;

                for (int col = start.Left; col < start.Right; col++)
                {
                    for (int row = start.Top; row < start.Bottom; row++)
                    {
                        var p = new IntVector2D(col, row);
                        // Every start cell begins with distance 0 and a priority equal to its
                        // heuristic alone. The start cells form several sources of one search.
                        _openQueue.Enqueue(p, EstimateDistanceBetween(start, p, end));
                        _distancesFromStart[p.X + XOffset, p.Y + YOffset] = 0;
                    }
                }
            }
            else
            {
                // Any end cell already closed by an earlier call has its distance settled, so the
                // smallest of those is returned without further work. The first closed cell is
                // always accepted because bestTarget is still null at that point.
                IntVector2D? bestTarget = null;
                var bestDistance = float.MaxValue;
                for (int col = end.Left; col < end.Right; col++)
                {
                    for (int row = end.Top; row < end.Bottom; row++)
                    {
                        var p = new IntVector2D(col, row);
                        if (_closed[p.X + XOffset, p.Y + YOffset])
                        {
                            float dist = _distancesFromStart[p.X + XOffset, p.Y + YOffset];
                            if (bestTarget == null || dist < bestDistance)
                            {
                                bestTarget = p;
                                bestDistance = dist;
                            }
                        }
                    }
                }
                if (bestTarget != null)
                    return (bestTarget.Value, bestDistance);


                // The open cells were scored against the previous end. A new end changes each
                // heuristic, so each node is rescored as heuristic plus stored distance, and the
                // heap is rebuilt before the search continues.
                if (_prevEnd == null || _prevEnd != end)
                {
                    _openQueue.UpdateAllDistances(this, start, end, (p, s, e, cell) =>
                    {
                        var estCost = p.EstimateDistanceBetween(s, cell, e);
                        return estCost + p._distancesFromStart[cell.X + p.XOffset, cell.Y + p.YOffset];
                    });
                    _prevEnd = end;
                }
            }

            // Each iteration closes exactly one cell, so maxIterations caps the number of expanded
            // cells. An empty queue means nothing reachable is left.
            for (int iter = 0; iter < maxIterations && _openQueue.Count > 0; iter++)
            {
                var cur = _openQueue.Dequeue(out var totalEstimatedCost);
                // The cell is marked closed before its neighbours are handled, so a move back to
                // it is ignored.
                _closed[cur.X + XOffset, cur.Y + YOffset] = true;

                // Neighbour offsets use y growing downward: Top is (0, -1) and Bottom is (0, 1).
                // Neighbours are indexed without a bounds check, so the flags or costs must never
                // open a move off the grid.
                if (_adjacency != null)
                {
                    var flags = _adjacency[cur.X + XOffset, cur.Y + YOffset];

                    if ((flags & AdjacencyFlags.Top) != 0) HandleAdjacentNode(start, cur, 0, -1, end, StraightCost);
                    if ((flags & AdjacencyFlags.Left) != 0) HandleAdjacentNode(start, cur, -1, 0, end, StraightCost);
                    if ((flags & AdjacencyFlags.Right) != 0) HandleAdjacentNode(start, cur, 1, 0, end, StraightCost);
                    if ((flags & AdjacencyFlags.Bottom) != 0) HandleAdjacentNode(start, cur, 0, 1, end, StraightCost);

                    if (_diagonalsAllowed)
                    {
                        if ((flags & AdjacencyFlags.TopLeft) != 0) HandleAdjacentNode(start, cur, -1, -1, end, DiagonalCost);
                        if ((flags & AdjacencyFlags.TopRight) != 0) HandleAdjacentNode(start, cur, 1, -1, end, DiagonalCost);
                        if ((flags & AdjacencyFlags.BottomLeft) != 0) HandleAdjacentNode(start, cur, -1, 1, end, DiagonalCost);
                        if ((flags & AdjacencyFlags.BottomRight) != 0) HandleAdjacentNode(start, cur, 1, 1, end, DiagonalCost);
                    }
                }
                else
                {
                    var x = cur.X + XOffset;
                    var y = cur.Y + YOffset;
                    // The cost array is indexed by direction first, then by offset x and y,
                    // matching the layout checked in Reset.
                    float upCost = _costs[0, x, y];
                    float leftCost = _costs[1, x, y];
                    float rightCost = _costs[2, x, y];
                    float downCost = _costs[3, x, y];

                    if (!float.IsPositiveInfinity(upCost)) HandleAdjacentNode(start, cur, 0, -1, end, upCost);
                    if (!float.IsPositiveInfinity(leftCost)) HandleAdjacentNode(start, cur, -1, 0, end, leftCost);
                    if (!float.IsPositiveInfinity(rightCost)) HandleAdjacentNode(start, cur, 1, 0, end, rightCost);
                    if (!float.IsPositiveInfinity(downCost)) HandleAdjacentNode(start, cur, 0, 1, end, downCost);

                    if (_diagonalsAllowed)
                    {
                        float upLeftCost = _costs[4, x, y];
                        float upRightCost = _costs[5, x, y];
                        float downLeftCost = _costs[6, x, y];
                        float downRightCost = _costs[7, x, y];

                        if (!float.IsPositiveInfinity(upLeftCost)) HandleAdjacentNode(start, cur, -1, -1, end, upLeftCost);
                        if (!float.IsPositiveInfinity(upRightCost)) HandleAdjacentNode(start, cur, 1, -1, end, upRightCost);
                        if (!float.IsPositiveInfinity(downLeftCost)) HandleAdjacentNode(start, cur, -1, 1, end, downLeftCost);
                        if (!float.IsPositiveInfinity(downRightCost)) HandleAdjacentNode(start, cur, 1, 1, end, downRightCost);
                    }
                }

                // The goal test comes after the neighbour expansion, so the goal's neighbours are
                // already queued if a cached search resumes later from this state.
                if (end.Contains(cur))
                    return (cur, totalEstimatedCost);
            }

            // The flag is true only when the cap ended the loop while cells remained open. An
            // empty queue means the end is unreachable.
            DidReachMaxIterations = _openQueue.Count > 0;
            return null;
        }
        /// <summary>
        /// Runs a Dijkstra flood with priority equal to the distance alone, yielding each cell as
        /// it is closed. Because it is an iterator, the reset below and the final flag update
        /// happen only when enumeration actually starts or finishes.
        /// </summary>
        protected virtual IEnumerable<(IntVector2D Cell, float Distance)> FindAllNodeDistancePairs(IntRect start, Predicate<IntVector2D> returnOnly, int maxIterations)
        {
            DidReachMaxIterations = false;
            _closed.Clear();
            _openQueue.Clear();
            _distancesFromStart.Clear();
            _cameFrom.Clear();

            _prevStart = start;
            // With _prevStart set and _prevEnd null, a later cached FindCellDistancePair call from
            // the same start resumes this flood and rescores the open queue with the heuristic.
            _prevEnd = null;

            for (int row = start.Top; row < start.Bottom; row++)
            {
                for (int col = start.Left; col < start.Right; col++)
                {
                    var p = new IntVector2D(col, row);
                    // A priority of 0 matches the zero distance, since this mode adds no
                    // heuristic.
                    _openQueue.Enqueue(p, 0);
                    _distancesFromStart[p.X + XOffset, p.Y + YOffset] = 0;
                }
            }

            for (int iter = 0; iter < maxIterations && _openQueue.Count > 0; iter++)
            {
                var cur = _openQueue.Dequeue(out var totalEstimatedCost);
                _closed[cur.X + XOffset, cur.Y + YOffset] = true;

                if (_adjacency != null)
                {
                    var flags = _adjacency[cur.X + XOffset, cur.Y + YOffset];

                    if ((flags & AdjacencyFlags.Top) != 0) HandleAdjacentNode(cur, 0, -1, StraightCost);
                    if ((flags & AdjacencyFlags.Left) != 0) HandleAdjacentNode(cur, -1, 0, StraightCost);
                    if ((flags & AdjacencyFlags.Right) != 0) HandleAdjacentNode(cur, 1, 0, StraightCost);
                    if ((flags & AdjacencyFlags.Bottom) != 0) HandleAdjacentNode(cur, 0, 1, StraightCost);

                    if (_diagonalsAllowed)
                    {
                        if ((flags & AdjacencyFlags.TopLeft) != 0) HandleAdjacentNode(cur, -1, -1, DiagonalCost);
                        if ((flags & AdjacencyFlags.TopRight) != 0) HandleAdjacentNode(cur, 1, -1, DiagonalCost);
                        if ((flags & AdjacencyFlags.BottomLeft) != 0) HandleAdjacentNode(cur, -1, 1, DiagonalCost);
                        if ((flags & AdjacencyFlags.BottomRight) != 0) HandleAdjacentNode(cur, 1, 1, DiagonalCost);
                    }
                }
                else
                {
                    var x = cur.X + XOffset;
                    var y = cur.Y + YOffset;
                    float upCost = _costs[0, x, y];
                    float leftCost = _costs[1, x, y];
                    float rightCost = _costs[2, x, y];
                    float downCost = _costs[3, x, y];

                    if (!float.IsPositiveInfinity(upCost)) HandleAdjacentNode(cur, 0, -1, upCost);
                    if (!float.IsPositiveInfinity(leftCost)) HandleAdjacentNode(cur, -1, 0, leftCost);
                    if (!float.IsPositiveInfinity(rightCost)) HandleAdjacentNode(cur, 1, 0, rightCost);
                    if (!float.IsPositiveInfinity(downCost)) HandleAdjacentNode(cur, 0, 1, downCost);

                    if (_diagonalsAllowed)
                    {
                        float upLeftCost = _costs[4, x, y];
                        float upRightCost = _costs[5, x, y];
                        float downLeftCost = _costs[6, x, y];
                        float downRightCost = _costs[7, x, y];

                        if (!float.IsPositiveInfinity(upLeftCost)) HandleAdjacentNode(cur, -1, -1, upLeftCost);
                        if (!float.IsPositiveInfinity(upRightCost)) HandleAdjacentNode(cur, 1, -1, upRightCost);
                        if (!float.IsPositiveInfinity(downLeftCost)) HandleAdjacentNode(cur, -1, 1, downLeftCost);
                        if (!float.IsPositiveInfinity(downRightCost)) HandleAdjacentNode(cur, 1, 1, downRightCost);
                    }
                }

                // A null predicate yields every cell. The yielded value is the priority, which
                // here equals the distance from start.
                if (returnOnly == null || returnOnly.Invoke(cur))
                    yield return (cur, totalEstimatedCost);
            }

            // This line runs only if the caller enumerates to the end. A partial enumeration
            // leaves the flag false.
            DidReachMaxIterations = _openQueue.Count > 0;
        }

        /// <summary>
        /// Relaxes one A* move. Closed cells are skipped. A cell not yet open is queued with
        /// heuristic plus new distance. An open cell is re-prioritised only if the new distance is
        /// strictly shorter, which keeps the first predecessor found on ties.
        /// </summary>
        private void HandleAdjacentNode(IntRect start, IntVector2D cur, int xChange, int yChange, IntRect end, float dist)
        {
            var p = new IntVector2D(cur.X + xChange, cur.Y + yChange);
            if (_closed[p.X + XOffset, p.Y + YOffset])
                return;

            // The distance of the current cell is final because it has just been dequeued. The
            // step cost is added to it, for example 3 + 1.5 = 4.5 for a diagonal step worth 1.5.
            var totalDist = _distancesFromStart[cur.X + XOffset, cur.Y + YOffset] + dist;
            // A cell that is neither closed nor open has stale values in the shared arrays, so
            // this branch writes them before anything reads them.
            if (!_openQueue.ContainsPoint(p))
            {
                var estDist = EstimateDistanceBetween(start, p, end);
                var totalEstimatedCost = estDist + totalDist;
                _openQueue.Enqueue(p, totalEstimatedCost);
                _distancesFromStart[p.X + XOffset, p.Y + YOffset] = totalDist;
                _cameFrom[p.X + XOffset, p.Y + YOffset] = cur;
            }
            else if (totalDist < _distancesFromStart[p.X + XOffset, p.Y + YOffset])
            {
                var estDist = EstimateDistanceBetween(start, p, end);
                var totalEstimatedCost = estDist + totalDist;
                _openQueue.UpdateDistance(p, totalEstimatedCost);
                _distancesFromStart[p.X + XOffset, p.Y + YOffset] = totalDist;
                _cameFrom[p.X + XOffset, p.Y + YOffset] = cur;
            }
        }
        /// <summary>
        /// Works like the A* relaxation above, but uses the raw distance as priority, so cells
        /// leave the queue in order of true distance when step costs are non-negative.
        /// </summary>
        private void HandleAdjacentNode(IntVector2D cur, int xChange, int yChange, float dist)
        {
            var p = new IntVector2D(cur.X + xChange, cur.Y + yChange);
            if (_closed[p.X + XOffset, p.Y + YOffset])
                return;

            var totalDist = _distancesFromStart[cur.X + XOffset, cur.Y + YOffset] + dist;
            if (!_openQueue.ContainsPoint(p))
            {
                _openQueue.Enqueue(p, totalDist);
                _distancesFromStart[p.X + XOffset, p.Y + YOffset] = totalDist;
                _cameFrom[p.X + XOffset, p.Y + YOffset] = cur;
            }
            else if (totalDist < _distancesFromStart[p.X + XOffset, p.Y + YOffset])
            {
                _openQueue.UpdateDistance(p, totalDist);
                _distancesFromStart[p.X + XOffset, p.Y + YOffset] = totalDist;
                _cameFrom[p.X + XOffset, p.Y + YOffset] = cur;
            }
        }

        /// <summary>
        /// Scales the grid distance to the end rectangle by HeuristicFactor. When CrossFactor is
        /// non-zero, it adds a penalty that grows as the cell drifts from the straight line between
        /// the start and end rectangles.
        /// </summary>
        protected virtual float EstimateDistanceBetween(IntRect start, IntVector2D cur, IntRect end)
        {
            var cost = GridTools.CalcGridDistanceBetween(cur, end, _diagonalsAllowed, StraightCost, DiagonalCost);
            if (!CrossFactor.Equals(0))
            {
                // dx1 and dy1 give the offset from the cell to the nearest column and row of the
                // end rectangle, and are 0 inside its span. dx2 and dy2 give the same offset
                // measured from the start rectangle's edge nearest the end.
                var dx1 = cur.X < end.Left ? cur.X - end.Left : cur.X >= end.Right ? cur.X - (end.Right - 1) : 0;
                var dy1 = cur.Y < end.Top ? cur.Y - end.Top : cur.Y >= end.Bottom ? cur.Y - (end.Bottom - 1) : 0;
                var dx2 = start.Right <= end.Left ? start.Right - 1 - end.Left : start.Left >= end.Right ? start.Left - (end.Right - 1) : 0;
                var dy2 = start.Bottom <= end.Top ? start.Bottom - 1 - end.Top : start.Top >= end.Bottom ? start.Top - (end.Bottom - 1) : 0;
                // Example with start cell (0,0) and end cell (4,2): dx2 = -4 and dy2 = -2. For
                // cell (2,1), dx1 = -2 and dy1 = -1, so 4 - 4 = 0 and there is no penalty. For
                // cell (2,0), dy1 = -2, so 4 - 8 = -4 before Mathx.Abs, scaled by CrossFactor.
                var groupCross = Mathx.Abs(dx1 * dy2 - dx2 * dy1);
                return cost * HeuristicFactor + groupCross * CrossFactor;
            }
            else
            {
                return cost * HeuristicFactor;
            }
        }

        /// <summary>
        /// Follows predecessor links from the end cell until a cell inside the start rectangle is
        /// reached, then copies the cells in reverse so the path runs from start to end. Every cell
        /// on the chain outside the start must have been reached by the search that just ran.
        /// </summary>
        private CompletedGridPath ReconstructPath(IntRect start, IntVector2D end, float totalLength)
        {
            using (var reversedPath = TempList<IntVector2D>.Alloc())
            {
                reversedPath.Add(end);

                var cur = end;
                // Start cells never get a predecessor written, so the loop has to stop on
                // containment in the start rectangle rather than on a missing link.
                while (!start.Contains(cur))
                {
                    cur = _cameFrom[cur.X + XOffset, cur.Y + YOffset];
                    reversedPath.Add(cur);
                }

                var result = CompletedGridPath.Alloc();
                // Raising the capacity once avoids repeated growth while the cells are copied.
                result.Path.Capacity = Math.Max(result.Path.Capacity, reversedPath.Count);
                for (int i = reversedPath.Count - 1; i >= 0; i--)
                    result.Path.Add(reversedPath[i]);
                result.TotalLength = totalLength;

                return result;
            }
        }

        private partial class OpenNode
        {
            /// <summary>
            /// These give min-heap order: a smaller total estimated cost means a higher priority.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool CompareLessThan(OpenNode node1, OpenNode node2)
            {
                return node1.TotalEstimatedCost < node2.TotalEstimatedCost;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool CompareGreaterThan(OpenNode node1, OpenNode node2)
            {
                return node1.TotalEstimatedCost > node2.TotalEstimatedCost;
            }
        }
        /// <summary>
        /// A single shared instance with a private constructor; Array.Sort uses it in
        /// UpdateAllDistances to order nodes by ascending cost.
        /// </summary>
        private class OpenNodeComparer : IComparer<OpenNode>
        {
            public static OpenNodeComparer Instance = new OpenNodeComparer();

            private OpenNodeComparer() { }

            public int Compare(OpenNode n1, OpenNode n2)
            {
                return n1.TotalEstimatedCost.CompareTo(n2.TotalEstimatedCost);
            }
        }
        private partial class OpenNodeQueue
        {
            public int Count { get { return _heapCount; } }

            /// <summary>
            /// The heap starts with room for 64 nodes and doubles when full. The lookup array maps
            /// each offset cell to its open node, or to null.
            /// </summary>
            public OpenNodeQueue(AStarGridPathfinder pathfinder, int width, int height)
            {
                _heap = new OpenNode[64];
                _unusedOpenNodes = new Queue<OpenNode>();
                _pathfinder = pathfinder;
                _nodesByPoint = new Fast2DArray<OpenNode>(width, height);
            }

            /// <summary>
            /// Only cells currently in the heap have a node; Dequeue and Clear null the entry, so
            /// closed cells report false.
            /// </summary>
            public bool ContainsPoint(IntVector2D point)
            {
                return _nodesByPoint[point.X + _pathfinder.XOffset, point.Y + _pathfinder.YOffset] != null;
            }
            public void Enqueue(IntVector2D point, float totalEstimatedCost)
            {
                var node = AllocOpenNode(point, totalEstimatedCost);
                AddToHeapArray(node);
                _nodesByPoint[point.X + _pathfinder.XOffset, point.Y + _pathfinder.YOffset] = node;
            }
            /// <summary>
            /// Requires Count &gt; 0, since an empty heap has no node at index 0. Point is read
            /// after the release; the release only enqueues the node, so its fields stay intact
            /// until AllocOpenNode reuses it.
            /// </summary>
            public IntVector2D Dequeue(out float totalEstimatedCost)
            {
                var node = _heap[0];
                totalEstimatedCost = node.TotalEstimatedCost;
                RemoveAtIndex(0);
                _nodesByPoint[node.Point.X + _pathfinder.XOffset, node.Point.Y + _pathfinder.YOffset] = null;
                ReleaseOpenNode(node);
                return node.Point;
            }
            /// <summary>
            /// Requires ContainsPoint(point). Removing and re-adding the node restores heap order
            /// whether the cost went down or up.
            /// </summary>
            public void UpdateDistance(IntVector2D point, float totalEstimatedDistance)
            {
                var node = _nodesByPoint[point.X + _pathfinder.XOffset, point.Y + _pathfinder.YOffset];
                RemoveAtIndex(node.HeapIndex);
                node.TotalEstimatedCost = totalEstimatedDistance;
                AddToHeapArray(node);
            }
            /// <summary>
            /// After rescoring, a sort in ascending order is itself a valid min-heap, because each
            /// child index 2i+1 or 2i+2 is greater than its parent index i. The HeapIndex values
            /// are then rewritten to match the new slots.
            /// </summary>
            public void UpdateAllDistances(AStarGridPathfinder pathfinder, IntRect start, IntRect end, CellDistanceUpdater distanceFunc)
            {
                for (int i = 0; i < _heapCount; i++)
                {
                    var node = _heap[i];
                    node.TotalEstimatedCost = distanceFunc(pathfinder, start, end, node.Point);
                }
                Array.Sort(_heap, 0, _heapCount, OpenNodeComparer.Instance);
                for (int i = 0; i < _heapCount; i++)
                    _heap[i].HeapIndex = i;
            }
            /// <summary>
            /// Each queued node has its lookup entry nulled and goes back to the pool, leaving no
            /// stale point-to-node link for ContainsPoint.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < _heapCount; i++)
                {
                    var node = _heap[i];
                    _nodesByPoint[node.Point.X + _pathfinder.XOffset, node.Point.Y + _pathfinder.YOffset] = null;
                    ReleaseOpenNode(node);
                }
                Array.Clear(_heap, 0, _heapCount);
                _heapCount = 0;
            }

            /// <summary>
            /// Fills the hole at i with the last node, then sifts that node up if it beats its
            /// parent, or down otherwise. If i was the last slot, the node is copied onto itself
            /// and then nulled, and both loops do nothing.
            /// </summary>
            private void RemoveAtIndex(int i)
            {
                _heapCount--;
                _heap[i] = _heap[_heapCount];
                _heap[i].HeapIndex = i;
                _heap[_heapCount] = null; // just to keep things tidy

                // The i < _heapCount guard skips the sift-up when the removed slot was the last
                // one, since slot i is then empty.
                while (i > 0 && i < _heapCount && OpenNode.CompareLessThan(_heap[i], _heap[(i - 1) / 2]))
                {
                    SwapNodes(ref _heap[i], ref _heap[(i - 1) / 2]);
                    i = (i - 1) / 2;
                }

                while (true)
                {
                    // moves the highest-priority child up as the parent (if there is one) so long as it
                    // has higher priority than the existing parent
                    var parentIndex = i;
                    var rightChildIndex = 2 * (i + 1);
                    var leftChildIndex = rightChildIndex - 1;

                    // The two comparisons leave i on the smallest of parent, left child and right
                    // child. Children of slot i sit at 2i+1 and 2i+2.
                    if (rightChildIndex < _heapCount)
                    {
                        // there's a right child
                        if (OpenNode.CompareGreaterThan(_heap[i], _heap[leftChildIndex]))
                            i = leftChildIndex;
                        if (OpenNode.CompareGreaterThan(_heap[i], _heap[rightChildIndex]))
                            i = rightChildIndex;
                    }
                    else if (leftChildIndex < _heapCount) // there's only a left child
                    {
                        if (OpenNode.CompareGreaterThan(_heap[i], _heap[leftChildIndex]))
                            i = leftChildIndex;
                    }

                    if (i != parentIndex)
                    {
                        // the heap has changed in a way that will require swapping the parent node with a child node
                        SwapNodes(ref _heap[i], ref _heap[parentIndex]);
                        // continue the loop, which will make the node to swap's index go down
                    }
                    else // if the node to swap did not change
                        return;
                }
            }
            private void AddToHeapArray(OpenNode node)
            {
                // Example: a full 64-slot heap grows to 128 slots, and existing nodes keep their
                // indices.
                if (_heapCount == _heap.Length)
                {
                    var newArr = new OpenNode[_heapCount * 2];
                    _heap.CopyTo(newArr, 0);
                    _heap = newArr;
                }

                node.HeapIndex = _heapCount;
                _heap[_heapCount] = node;
                var curIndex = _heapCount;
                // Sifts the new node toward the root while its cost is strictly lower than its
                // parent's. Equal costs stop the climb.
                while (curIndex > 0)
                {
                    var parentIndex = (curIndex - 1) / 2;
                    var parent = _heap[parentIndex];
                    if (OpenNode.CompareLessThan(node, parent)) // if the node's distance < the parent's distance
                    {
                        SwapNodes(ref _heap[curIndex], ref _heap[parentIndex]);
                        curIndex = parentIndex;
                    }
                    else // if no swap occurred, it won't swap again until another node is added
                        break;
                }

                // The count is raised only after the sift-up, so the loop above works only on
                // slots that already hold nodes.
                _heapCount++;
            }

            /// <summary>
            /// An empty pool is refilled with 64 new nodes at a time. Reused nodes keep their old
            /// HeapIndex until AddToHeapArray sets it.
            /// </summary>
            private OpenNode AllocOpenNode(IntVector2D point, float totalEstimatedCost)
            {
                if (_unusedOpenNodes.Count == 0)
                {
                    for (int i = 0; i < 64; i++)
                        _unusedOpenNodes.Enqueue(new OpenNode());
                }
                var node = _unusedOpenNodes.Dequeue();
                node.Point = point;
                node.TotalEstimatedCost = totalEstimatedCost;
                return node;
            }
            private void ReleaseOpenNode(OpenNode openNode)
            {
                _unusedOpenNodes.Enqueue(openNode);
            }

            /// <summary>
            /// After Util.Swap exchanges the two slots, the second call exchanges the HeapIndex
            /// values, so each node's index again matches the slot it now occupies, which
            /// UpdateDistance relies on.
            /// </summary>
            private static void SwapNodes(ref OpenNode n1, ref OpenNode n2)
            {
                Util.Swap(ref n1, ref n2);
                Util.Swap(ref n1.HeapIndex, ref n2.HeapIndex);
            }
        }
    }
}
