/*
 * Finds shortest routes between rectangles of integer grid cells. With a destination it runs an A*
 * search; without one it runs a sweep keyed on distance alone. Edges come either from per-cell
 * adjacency flags with fixed straight and diagonal costs, or from a per-cell table of direction
 * costs in which positive infinity means no edge. Both searches share one open priority queue,
 * closed set, distance map and predecessor map held on the instance. With caching on, a later call
 * with the same start rectangle resumes from that state, and paths are rebuilt by walking the
 * predecessor map back from the cell that was reached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// All search state lives on the instance and every public search method reads and changes it,
    /// so one instance serves one search at a time. The public overloads all lead into
    /// FindNodeDistancePair or FindAllNodeDistancePairs.
    /// </summary>
    public class AStarGridPathfinder : IPathfinder<IntVector2D>
    {
        #region Static Methods

        /// <summary>
        /// Walks the predecessor map back from end until it reaches a cell with no entry, adding
        /// each cell at the front so the list runs from start to end. For example, with entries
        /// {C→B, B→A} and end C, the result is [A, B, C]. Start cells never get an entry when they
        /// are seeded, so the walk stops at one. totalLength is passed through unchanged.
        /// </summary>
        private static CompletedGridPath ReconstructPath(
            IDictionary<IntVector2D, IntVector2D> cameFrom, IntVector2D end, float totalLength)
        {
            var reconstructedPath = new LinkedList<IntVector2D>();
            reconstructedPath.AddFirst(end);
            IntVector2D cur;

            while (cameFrom.TryGetValue(end, out cur))
            {
                end = cur;
                reconstructedPath.AddFirst(end);
            }

            // The linked list is copied into a presized List so the path can be handed out as a
            // read-only indexable list.
            var asList = new List<IntVector2D>(reconstructedPath.Count);
            asList.AddRange(reconstructedPath);

            return new CompletedGridPath(totalLength, asList.AsReadOnly());
        }

        #endregion

        /// <summary>
        /// In adjacency mode this is the cost of each orthogonal step. EstimateDistanceBetween
        /// always uses it, so in cost-table mode it still shapes the estimate.
        /// </summary>
        public float StraightCost { get; set; }

        /// <summary>
        /// The diagonal counterpart of StraightCost; it defaults to the square root of two, about
        /// 1.414.
        /// </summary>
        public float DiagonalCost { get; set; }

        /// <summary>
        /// Multiplies the whole estimate. Because the default sits just above 1, a cell with g + h
        /// equal to another cell's but a smaller h gets the smaller priority, so cells nearer the
        /// end are expanded first.
        /// </summary>
        public float HeuristicFactor { get; set; }

        /// <summary>
        /// Weight of the cross-product term in EstimateDistanceBetween. Zero skips that term
        /// entirely.
        /// </summary>
        public float CrossFactor { get; set; }

        /// <summary>
        /// Added to a cell's X before indexing the adjacency or cost arrays, so cell (0, 0) reads
        /// grid entry (XOffset, YOffset). YOffset does the same for Y.
        /// </summary>
        public int XOffset { get; set; }

        public int YOffset { get; set; }

        /// <summary>
        /// When true, a call whose start rectangle equals the previous one reuses the closed set,
        /// the open queue and the distances instead of clearing them.
        /// </summary>
        public bool EnableCaching { get; set; }

        /// <summary>
        /// Set true when a search loop ran out of iterations while open cells remained.
        /// </summary>
        public bool DidReachMaxIterations { get; private set; }

        /// <summary>
        /// Non-null only when built from adjacency flags; its presence picks flag mode in both
        /// search loops.
        /// </summary>
        protected readonly Fast2DArray<AdjacencyFlags> _adjacency;
        
        /// <summary>
        /// Non-null only when built from a cost table, indexed as [direction, x, y].
        /// </summary>
        protected readonly Fast3DArray<float> _costs;
        
        protected readonly bool _diagonalsAllowed;

        /// <summary>
        /// Cells already expanded; the distance stored for each is final for the current start.
        /// </summary>
        private readonly HashSet<IntVector2D> _closed = new HashSet<IntVector2D>();

        private readonly OpenNodeQueue _openQueue = new OpenNodeQueue();

        /// <summary>
        /// Distance from the start rectangle (g) for every open or closed cell. Start cells hold 0,
        /// and HandleAdjacentNode relies on the current cell always having an entry here.
        /// </summary>
        private readonly Dictionary<IntVector2D, float> _distancesFromStart = new Dictionary<IntVector2D, float>();

        /// <summary>
        /// Predecessor of each reached cell on its best-known route. ReconstructPath follows these
        /// links.
        /// </summary>
        private readonly Dictionary<IntVector2D, IntVector2D> _cameFrom = new Dictionary<IntVector2D, IntVector2D>();
        
        /// <summary>
        /// The start rectangle the cached state belongs to; null means there is no state to resume.
        /// </summary>
        private IntRect? _prevStart;

        /// <summary>
        /// The end rectangle the open priorities were computed for. Null means the priorities are
        /// plain distances left by the all-distances sweep.
        /// </summary>
        private IntRect? _prevEnd;

        public AStarGridPathfinder(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed)
        {
            if (adjacency == null)
            {
                throw new ArgumentNullException(nameof(adjacency));
            }

            // In this mode, edges exist only where a flag is set, and each edge costs StraightCost
            // or DiagonalCost.
            this.StraightCost = 1;
            this.DiagonalCost = (float)Math.Sqrt(2);
            this.HeuristicFactor = 1.00001f;
            this.CrossFactor = 0.00001f;
            this.EnableCaching = true;

            this._diagonalsAllowed = diagonalsAllowed;
            this._adjacency = adjacency;
        }

        /// <summary>
        /// Each cost entry is the cost of leaving that cell in one direction. Indices 0–3 are top,
        /// left, right and bottom; indices 4–7 are the diagonals. A width of 8 turns diagonals on.
        /// </summary>
        public AStarGridPathfinder(Fast3DArray<float> costs)
        {
            if (costs == null)
            {
                throw new ArgumentNullException(nameof(costs));
            }

            if (costs.Width != 4 && costs.Width != 8)
            {
                throw new ArgumentException("The first dimension of the specified costs array must have a " +
                                            "length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs));
            }

            this._diagonalsAllowed = costs.Width == 8;

            this.StraightCost = 1;
            this.DiagonalCost = (float)Math.Sqrt(2);
            this.HeuristicFactor = 1.00001f;
            this.CrossFactor = 0.00001f;
            this.EnableCaching = true;

            this._costs = costs;
        }

        /// <summary>
        /// Explicit interface members forward to the public overloads, which return the concrete
        /// path type.
        /// </summary>
        IPath<IntVector2D> IPathfinder<IntVector2D>.FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations)
        {
            return this.FindShortestPath(start, end, maxIterations);
        }

        public virtual CompletedGridPath FindShortestPath(IntVector2D start, IntVector2D end, 
            int maxIterations = int.MaxValue)
        {
            // A single cell becomes a 1×1 rectangle, so every search runs on rectangles.
            return this.FindShortestPath(new IntRect(start, IntVector2D.One), new IntRect(end, IntVector2D.One), 
                maxIterations);
        }

        /// <summary>
        /// Returns null when no cell of end was reached, whether the region was exhausted or
        /// maxIterations ran out.
        /// </summary>
        public virtual CompletedGridPath FindShortestPath(IntRect start, IntRect end, int maxIterations = int.MaxValue)
        {
            var nodeResult = this.FindNodeDistancePair(start, end, maxIterations);

            // The path is rebuilt from _cameFrom as it stands after the search, so this must
            // happen before any other call changes the shared state.
            return nodeResult == null ? null : ReconstructPath(this._cameFrom, nodeResult.Value.Node,
                nodeResult.Value.Distance);
        }

        public virtual float? FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations = int.MaxValue)
        {
            return this.FindShortestDistance(new IntRect(start, IntVector2D.One), new IntRect(end, IntVector2D.One), 
                maxIterations);
        }

        public virtual float? FindShortestDistance(IntRect start, IntRect end, 
            int maxIterations = int.MaxValue)
        {
            var nodeResult = this.FindNodeDistancePair(start, end, maxIterations);

            // Runs the same search as FindShortestPath but skips rebuilding the path.
            return nodeResult?.Distance;
        }

        IEnumerable<IPath<IntVector2D>> IPathfinder<IntVector2D>.FindAllShortestPaths(
            IntVector2D start, Predicate<IntVector2D> returnOnly, int maxIterations)
        {
            return this.FindAllShortestPaths(start, returnOnly, maxIterations);
        }

        public virtual IEnumerable<CompletedGridPath> FindAllShortestPaths(IntVector2D start, 
            Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            return this.FindAllShortestPaths(new IntRect(start, IntVector2D.One), returnOnly, maxIterations);
        }

        /// <summary>
        /// An iterator, so no work happens until it is enumerated. Each path is rebuilt from the
        /// shared predecessor map at the moment its cell is yielded.
        /// </summary>
        public virtual IEnumerable<CompletedGridPath> FindAllShortestPaths(IntRect start, 
            Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            foreach (var res in this.FindAllNodeDistancePairs(start, returnOnly, maxIterations))
            {
                yield return ReconstructPath(this._cameFrom, res.Node, res.Distance);
            }
        }

        public virtual IEnumerable<NodeDistancePair<IntVector2D>> FindAllShortestDistances(
            IntVector2D start, Predicate<IntVector2D> returnOnly = null, 
            int maxIterations = int.MaxValue)
        {
            return this.FindAllNodeDistancePairs(new IntRect(start, IntVector2D.One), returnOnly, maxIterations);
        }

        public virtual IEnumerable<NodeDistancePair<IntVector2D>> FindAllShortestDistances(IntRect start, 
            Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
        {
            return this.FindAllNodeDistancePairs(start, returnOnly, maxIterations);
        }

        /// <summary>
        /// Drops all cached state, so the next call starts a fresh search whatever EnableCaching
        /// says.
        /// </summary>
        public void ClearCache()
        {
            this._closed.Clear();
            this._openQueue.Clear();
            this._distancesFromStart.Clear();
            this._cameFrom.Clear();
            this._prevStart = null;
            this._prevEnd = null;
        }

        /// <summary>
        /// Runs A* from every cell of start toward any cell of end and returns the reached cell
        /// with its distance, or null. A fresh search seeds all start cells. A resumed search first
        /// looks for a settled cell already inside end, then keeps expanding from the saved open
        /// queue. Open priorities are g plus EstimateDistanceBetween. The returned distance is
        /// curCost, the priority with which the end cell left the queue.
        /// </summary>
        protected virtual NodeDistancePair<IntVector2D>? FindNodeDistancePair(IntRect start, IntRect end,
            int maxIterations)
        {
            // betterResult and betterCost hold the cheapest closed cell of end found in the cached
            // pass. float.MaxValue stands in for "none" in comparisons.
            this.DidReachMaxIterations = false;
            IntVector2D? betterResult = null;
            float betterCost = float.MaxValue;

            // Add initial nodes to open queue if not continuing from last iteration
            if (!this.EnableCaching || this._prevStart != start)
            {
                this._closed.Clear();
                this._openQueue.Clear();
                this._distancesFromStart.Clear();
                this._cameFrom.Clear();
                this._prevStart = start;
                this._prevEnd = end;

                for (int i = start.Left; i < start.Right; i++)
                {
                    for (int j = start.Top; j < start.Bottom; j++)
                    {
                        var point = new IntVector2D(i, j);
                        // Start cells have g = 0, so their priority is the estimate alone.
                        this._openQueue.Enqueue(point, this.EstimateDistanceBetween(start, point, end));
                        this._distancesFromStart[point] = 0;
                    }
                }
            }
            // Otherwise, check the closed set for a candidate path and return it if possible
            else
            {
                // Try to find a node that's already been closed that's in the destination rectangle

                for (int i = end.Left; i < end.Right; i++)
                {
                    for (int j = end.Top; j < end.Bottom; j++)
                    {
                        var point = new IntVector2D(i, j);

                        if (!this._closed.Contains(point))
                        {
                            continue;
                        }

                        // Closed cells have settled distances, so the cheapest closed cell inside
                        // end is a candidate answer.
                        float cost = this._distancesFromStart[point];
                        
                        if (betterResult == null || cost < betterCost)
                        {
                            betterResult = point;
                            betterCost = cost;
                        }
                    }
                }

                // With nothing left open, no cheaper route can appear, so the candidate is final.
                if (betterResult != null && this._openQueue.Count == 0)
                {
                    return new NodeDistancePair<IntVector2D>(betterResult.Value, betterCost);
                }

                // The saved priorities include an estimate toward the old end. Each open cell is
                // rekeyed to its g plus the estimate toward the new end before the search goes on.
                if (this._prevEnd != end)
                {
                    this._openQueue.UpdateAllDistances(cell => 
                    {
                        float estDistToDest = this.EstimateDistanceBetween(start, cell, end);

                        return estDistToDest + this._distancesFromStart[cell];
                    });

                    this._prevEnd = end;
                }
            }
            
            //iterate at most maxIterations times, or exit early if there's no more open nodes
            for (int iter = 0; iter < maxIterations && this._openQueue.Count > 0; iter++)
            {
                float curCost;
                // Dequeue yields the open cell with the lowest priority, and curCost receives that
                // priority.
                var cur = this._openQueue.Dequeue(out curCost);

                // Once the lowest open priority is not below the candidate's distance, expanding
                // further cannot do better. For example, with a candidate at 7 and a dequeued
                // priority of 7.5, the candidate is returned. cur is put back first so the open
                // queue stays complete for the next cached call.
                if (betterResult != null && curCost >= betterCost)
                {
                    this._openQueue.Enqueue(cur, curCost);
                    return new NodeDistancePair<IntVector2D>(betterResult.Value, betterCost);
                }

                // Closing before the neighbours are handled keeps HandleAdjacentNode from treating
                // cur as a neighbour of itself.
                this._closed.Add(cur);

                if (this._adjacency != null)
                {
                    // Flags are read at the offset grid position. Each set flag adds the neighbour
                    // one step away; a y change of -1 is the Top direction.
                    var curAdjacency = this._adjacency[cur.X + this.XOffset, cur.Y + this.YOffset];

                    if ((curAdjacency & AdjacencyFlags.Top) != 0)
                    {
                        this.HandleAdjacentNode(start, cur, 0, -1, end, this.StraightCost);
                    }

                    if ((curAdjacency & AdjacencyFlags.Left) != 0)
                    {
                        this.HandleAdjacentNode(start, cur, -1, 0, end, this.StraightCost);
                    }

                    if ((curAdjacency & AdjacencyFlags.Right) != 0)
                    {
                        this.HandleAdjacentNode(start, cur, 1, 0, end, this.StraightCost);
                    }

                    if ((curAdjacency & AdjacencyFlags.Bottom) != 0)
                    {
                        this.HandleAdjacentNode(start, cur, 0, 1, end, this.StraightCost);
                    }
                    
                    // Diagonal flags are ignored unless diagonals were enabled at construction.
                    if (this._diagonalsAllowed)
                    {
                        if ((curAdjacency & AdjacencyFlags.TopLeft) != 0)
                        {
                            this.HandleAdjacentNode(start, cur, -1, -1, end, this.DiagonalCost);
                        }

                        if ((curAdjacency & AdjacencyFlags.TopRight) != 0)
                        {
                            this.HandleAdjacentNode(start, cur, 1, -1, end, this.DiagonalCost);
                        }

                        if ((curAdjacency & AdjacencyFlags.BottomLeft) != 0)
                        {
                            this.HandleAdjacentNode(start, cur, -1, 1, end, this.DiagonalCost);
                        }

                        if ((curAdjacency & AdjacencyFlags.BottomRight) != 0)
                        {
                            this.HandleAdjacentNode(start, cur, 1, 1, end, this.DiagonalCost);
                        }
                    }
                }
                else
                {
                    // Cost-table mode, where each edge uses the cost stored for its direction
                    // instead of StraightCost or DiagonalCost.
                    int cellX = cur.X + this.XOffset;
                    int cellY = cur.Y + this.YOffset;

                    float orthoTop = this._costs[0, cellX, cellY];
                    float orthoLeft = this._costs[1, cellX, cellY];
                    float orthoRight = this._costs[2, cellX, cellY];
                    float orthoBottom = this._costs[3, cellX, cellY];

                    // Positive infinity marks a blocked direction; any other value, zero included,
                    // is used as the step cost.
                    if (orthoTop != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(start, cur, 0, -1, end, orthoTop);
                    }

                    if (orthoLeft != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(start, cur, -1, 0, end, orthoLeft);
                    }

                    if (orthoRight != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(start, cur, 1, 0, end, orthoRight);
                    }

                    if (orthoBottom != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(start, cur, 0, 1, end, orthoBottom);
                    }
                    
                    if (this._diagonalsAllowed)
                    {
                        // Read only with eight directions, since a table four wide has no indices
                        // 4–7.
                        float topLeft = this._costs[4, cellX, cellY];
                        float topRight = this._costs[5, cellX, cellY];
                        float bottomLeft = this._costs[6, cellX, cellY];
                        float bottomRight = this._costs[7, cellX, cellY];

                        if (topLeft != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(start, cur, -1, -1, end, topLeft);
                        }

                        if (topRight != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(start, cur, 1, -1, end, topRight);
                        }

                        if (bottomLeft != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(start, cur, -1, 1, end, bottomLeft);
                        }

                        if (bottomRight != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(start, cur, 1, 1, end, bottomRight);
                        }
                    }
                }

                // This test comes after the neighbours are queued, so a later cached call resumes
                // with them already open.
                if (end.Contains(cur))
                {
                    return new NodeDistancePair<IntVector2D>(cur, curCost);
                }
            }

            // Stays false when the loop ended because the queue emptied. A candidate from the
            // cached pass is still returned when the loop finds nothing better.
            this.DidReachMaxIterations = this._openQueue.Count > 0;
            return betterResult == null ? (NodeDistancePair<IntVector2D>?)null
                : new NodeDistancePair<IntVector2D>(betterResult.Value, betterCost);
        }

        /// <summary>
        /// A uniform-cost sweep from start with no destination. Priorities are g alone, so cells
        /// come out in order of distance while all step costs are non-negative. Each newly closed
        /// cell that passes returnOnly is yielded. A resumed call yields every cell closed earlier
        /// before it goes on expanding. Because it is an iterator, the body runs only as the caller
        /// enumerates it.
        /// </summary>
        protected virtual IEnumerable<NodeDistancePair<IntVector2D>> FindAllNodeDistancePairs(
            IntRect start, Predicate<IntVector2D> returnOnly, int maxIterations)
        {
            this.DidReachMaxIterations = false;
            
            // Add initial nodes to open queue if not continuing from last iteration
            if (!this.EnableCaching || this._prevStart != start)
            {
                this._closed.Clear();
                this._openQueue.Clear();
                this._distancesFromStart.Clear();
                this._cameFrom.Clear();
                this._prevStart = start;
                // Null marks the priorities as plain distances, so a later targeted call will
                // rekey them.
                this._prevEnd = null;

                for (int i = start.Top; i < start.Bottom; i++)
                {
                    for (int j = start.Left; j < start.Right; j++)
                    {
                        var point = new IntVector2D(j, i);
                        // Every start cell enters with priority 0, its distance.
                        this._openQueue.Enqueue(point, 0);
                        this._distancesFromStart[point] = 0;
                    }
                }
            }
            // Otherwise, return the closed nodes
            else
            {
                // Closed cells from earlier calls already have settled distances, so they are
                // reported without more work. A HashSet gives no fixed enumeration order.
                foreach (var closedNode in this._closed)
                {
                    if (returnOnly == null || returnOnly(closedNode))
                    {
                        yield return new NodeDistancePair<IntVector2D>(
                            closedNode, 
                            this._distancesFromStart[closedNode]);
                    }
                }

                // Since we're not returning a destination, ensure that minimum distance is exactly the distance from start
                if (this._prevEnd != null)
                {
                    // A targeted search left g plus an estimate in the priorities; this resets
                    // each to g alone.
                    this._openQueue.UpdateAllDistances(cell => 
                    {
                        return this._distancesFromStart[cell];
                    });

                    this._prevEnd = null;
                }
            }

            // The iteration limit counts only cells expanded here, not cells yielded from the
            // cache.
            for (int iter = 0; iter < maxIterations && this._openQueue.Count > 0; iter++)
            {
                float curCost;
                var cur = this._openQueue.Dequeue(out curCost);
                // Every dequeued cell is closed and expanded whether or not returnOnly accepts it;
                // the predicate only filters what is yielded.
                this._closed.Add(cur);
                
                if (this._adjacency != null)
                {
                    var curAdjacency = this._adjacency[cur.X + this.XOffset, cur.Y + this.YOffset];

                    if ((curAdjacency & AdjacencyFlags.Top) != 0)
                    {
                        this.HandleAdjacentNode(cur, 0, -1, this.StraightCost);
                    }

                    if ((curAdjacency & AdjacencyFlags.Left) != 0)
                    {
                        this.HandleAdjacentNode(cur, -1, 0, this.StraightCost);
                    }

                    if ((curAdjacency & AdjacencyFlags.Right) != 0)
                    {
                        this.HandleAdjacentNode(cur, 1, 0, this.StraightCost);
                    }

                    if ((curAdjacency & AdjacencyFlags.Bottom) != 0)
                    {
                        this.HandleAdjacentNode(cur, 0, 1, this.StraightCost);
                    }
                    
                    if (this._diagonalsAllowed)
                    {
                        if ((curAdjacency & AdjacencyFlags.TopLeft) != 0)
                        {
                            this.HandleAdjacentNode(cur, -1, -1, this.DiagonalCost);
                        }

                        if ((curAdjacency & AdjacencyFlags.TopRight) != 0)
                        {
                            this.HandleAdjacentNode(cur, 1, -1, this.DiagonalCost);
                        }

                        if ((curAdjacency & AdjacencyFlags.BottomLeft) != 0)
                        {
                            this.HandleAdjacentNode(cur, -1, 1, this.DiagonalCost);
                        }

                        if ((curAdjacency & AdjacencyFlags.BottomRight) != 0)
                        {
                            this.HandleAdjacentNode(cur, 1, 1, this.DiagonalCost);
                        }
                    }
                }
                else
                {
                    int cellX = cur.X + this.XOffset;
                    int cellY = cur.Y + this.YOffset;

                    float orthoTop = this._costs[0, cellX, cellY];
                    float orthoLeft = this._costs[1, cellX, cellY];
                    float orthoRight = this._costs[2, cellX, cellY];
                    float orthoBottom = this._costs[3, cellX, cellY];

                    if (orthoTop != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(cur, 0, -1, orthoTop);
                    }

                    if (orthoLeft != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(cur, -1, 0, orthoLeft);
                    }

                    if (orthoRight != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(cur, 1, 0, orthoRight);
                    }

                    if (orthoBottom != float.PositiveInfinity)
                    {
                        this.HandleAdjacentNode(cur, 0, 1, orthoBottom);
                    }
                    
                    if (this._diagonalsAllowed)
                    {
                        float topLeft = this._costs[4, cellX, cellY];
                        float topRight = this._costs[5, cellX, cellY];
                        float bottomLeft = this._costs[6, cellX, cellY];
                        float bottomRight = this._costs[7, cellX, cellY];

                        if (topLeft != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(cur, -1, -1, topLeft);
                        }

                        if (topRight != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(cur, 1, -1, topRight);
                        }

                        if (bottomLeft != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(cur, -1, 1, bottomLeft);
                        }

                        if (bottomRight != float.PositiveInfinity)
                        {
                            this.HandleAdjacentNode(cur, 1, 1, bottomRight);
                        }
                    }
                }

                // The yield comes after the neighbours are queued, so the state is consistent if
                // the caller stops enumerating here.
                if (returnOnly == null || returnOnly(cur))
                {
                    yield return new NodeDistancePair<IntVector2D>(cur, curCost);
                }
            }

            // Runs only if enumeration reaches the end. A caller that stops early leaves the flag
            // false from the start of the call.
            this.DidReachMaxIterations = this._openQueue.Count > 0;
        }

        /// <summary>
        /// Relaxes one edge for A*. A closed neighbour is skipped. An unseen one is queued with g
        /// plus the estimate. An open one is rekeyed only if the new route is shorter. For example,
        /// with cur at g = 3 and a diagonal of 1.414, newDist is 4.414; an open neighbour at g = 5
        /// drops to 4.414 and takes cur as its predecessor.
        /// </summary>
        private void HandleAdjacentNode(IntRect start, IntVector2D cur, int xChange, int yChange, IntRect end, float dist)
        {
            var newCell = new IntVector2D(cur.X + xChange, cur.Y + yChange);

            if (this._closed.Contains(newCell))
            {
                return;
            }

            // Indexing _distancesFromStart requires an entry for cur, which every dequeued cell
            // has from seeding or from an earlier relaxation.
            float newDist = this._distancesFromStart[cur] + dist;

            // Open-queue membership tells unseen cells from open ones, because closed cells were
            // already filtered out above.
            if (!this._openQueue.ContainsPoint(newCell))
            {
                float estDistToDest = this.EstimateDistanceBetween(start, newCell, end);
                float estTotalDist = estDistToDest + newDist;

                this._openQueue.Enqueue(newCell, estTotalDist);
                this._distancesFromStart[newCell] = newDist;
                this._cameFrom[newCell] = cur;
            }
            else if (newDist < this._distancesFromStart[newCell])
            {
                // The estimate is recomputed rather than kept, since only g changed and the heap
                // needs the new total.
                float estDistToDest = this.EstimateDistanceBetween(start, newCell, end);
                float estTotalDist = estDistToDest + newDist;

                this._openQueue.UpdateDistance(newCell, estTotalDist);
                this._distancesFromStart[newCell] = newDist;
                this._cameFrom[newCell] = cur;
            }
        }

        /// <summary>
        /// The sweep version of the edge relaxation: identical except that the priority is g alone,
        /// with no estimate added.
        /// </summary>
        private void HandleAdjacentNode(IntVector2D cur, int xChange, int yChange, float dist)
        {
            var newCell = new IntVector2D(cur.X + xChange, cur.Y + yChange);

            if (this._closed.Contains(newCell))
            {
                return;
            }

            float newDist = this._distancesFromStart[cur] + dist;

            if (!this._openQueue.ContainsPoint(newCell))
            {
                float estTotalDist = newDist;

                this._openQueue.Enqueue(newCell, estTotalDist);
                this._distancesFromStart[newCell] = newDist;
                this._cameFrom[newCell] = cur;
            }
            else if (newDist < this._distancesFromStart[newCell])
            {
                float estTotalDist = newDist;

                this._openQueue.UpdateDistance(newCell, estTotalDist);
                this._distancesFromStart[newCell] = newDist;
                this._cameFrom[newCell] = cur;
            }
        }

        /// <summary>
        /// Starts from GridTools' grid distance between cur and end under the current step costs,
        /// scaled by HeuristicFactor. When CrossFactor is non-zero it adds a term that grows as cur
        /// strays from the straight line between start and end. That breaks ties between equal-cost
        /// routes toward the straighter one.
        /// </summary>
        protected virtual float EstimateDistanceBetween(IntRect start, IntVector2D cur, IntRect end)
        {
            float value = GridTools.CalcGridDistanceBetween(cur, end, this._diagonalsAllowed, 
                this.StraightCost, this.DiagonalCost);

            if (this.CrossFactor != 0)
            {
                // x1 and y1 give the offset from cur to the nearest column and row of end, and are
                // zero where cur lies within end's span on that axis. Right and Bottom are
                // exclusive, as the loops over rectangles show.
                int x1;

                if (cur.X < end.Left)
                {
                    x1 = cur.X - end.Left;
                }
                else if (cur.X >= end.Right)
                {
                    x1 = cur.X - (end.Right - 1);
                }
                else
                {
                    x1 = 0;
                }

                int y1;

                if (cur.Y < end.Top)
                {
                    y1 = cur.Y - end.Top;
                }
                else if (cur.Y >= end.Bottom)
                {
                    y1 = cur.Y - (end.Bottom - 1);
                }
                else
                {
                    y1 = 0;
                }

                // x2 and y2 give the same kind of offset from the near edge of start to end, and
                // are zero where the spans overlap.
                int x2;

                if (start.Right <= end.Left)
                {
                    x2 = start.Right - 1 - end.Left;
                }
                else if (start.Left >= end.Right)
                {
                    x2 = start.Left - (end.Right - 1);
                }
                else
                {
                    x2 = 0;
                }

                int y2;

                if (start.Bottom <= end.Top)
                {
                    y2 = start.Bottom - 1 - end.Top;
                }
                else if (start.Top >= end.Bottom)
                {
                    y2 = start.Top - (end.Bottom - 1);
                }
                else
                {
                    y2 = 0;
                }

                // Cross product of the two offsets. With a one-cell start at (0,0) and end (5,5),
                // x2 = y2 = -5. Cell (3,3) gives x1 = y1 = -2 and a cross of |10 - 10| = 0. Cell
                // (3,4) gives x1 = -2, y1 = -1 and a cross of |10 - 5| = 5, adding 0.00005 at the
                // default factor.
                int cross = Math.Abs((x1 * y2) - (x2 * y1));

                return (value * this.HeuristicFactor) + (cross * this.CrossFactor);
            }

            return value * this.HeuristicFactor;
        }

        /// <summary>
        /// A binary min-heap stored in an array and ordered by TotalEstimatedCost, with a map from
        /// cell to node. The map lets callers test membership and change a cell's priority without
        /// searching the heap. Each node records its own heap slot, and node objects are pooled for
        /// reuse.
        /// </summary>
        private class OpenNodeQueue
        {
            /// <summary>
            /// INIT_ARRAY_SIZE is the starting heap capacity, which doubles when full.
            /// OPEN_NODES_TO_ALLOC is how many nodes are added to the pool each time it runs dry.
            /// </summary>
            private const int INIT_ARRAY_SIZE = 64;

            private const int OPEN_NODES_TO_ALLOC = 64;
            
            public int Count { get { return this._heapCount; } }

            /// <summary>
            /// Holds exactly the cells currently in the heap: entries are added in Enqueue and
            /// removed in Dequeue and Clear.
            /// </summary>
            private readonly Dictionary<IntVector2D, OpenNode> _nodesByPoint = 
                new Dictionary<IntVector2D, OpenNode>();

            private OpenNode[] _heap = new OpenNode[INIT_ARRAY_SIZE];

            private int _heapCount;

            /// <summary>
            /// Released nodes wait here for AllocOpenNode to reuse them.
            /// </summary>
            private readonly Queue<OpenNode> _unusedOpenNodes = new Queue<OpenNode>();
            
            public bool ContainsPoint(IntVector2D point)
            {
                return this._nodesByPoint.ContainsKey(point);
            }

            /// <summary>
            /// Dictionary.Add throws on a duplicate key, so callers check ContainsPoint first and
            /// use UpdateDistance for cells already queued.
            /// </summary>
            public void Enqueue(IntVector2D point, float totalEstimatedCost)
            {
                var curNode = this.AllocOpenNode(point, totalEstimatedCost);
                this.AddToHeapArray(curNode);

                this._nodesByPoint.Add(point, curNode);
            }

            /// <summary>
            /// Removes and returns the root, which has the lowest priority. Callers check Count
            /// &gt; 0 before calling.
            /// </summary>
            public IntVector2D Dequeue(out float totalEstimatedCost)
            {
                var node = this._heap[0];

                totalEstimatedCost = node.TotalEstimatedCost;

                this.RemoveAtIndex(0);

                this._nodesByPoint.Remove(node.Point);

                // The node goes back to the pool before Point is read, which is fine because no
                // allocation can reuse it in between.
                this.ReleaseOpenNode(node);

                return node.Point;
            }

            /// <summary>
            /// Removing and reinserting the same node object re-sorts it for the new priority in
            /// either direction, and keeps its map entry valid.
            /// </summary>
            public void UpdateDistance(IntVector2D point, float totalEstimatedDistance)
            {
                var existingNode = this._nodesByPoint[point];
                this.RemoveAtIndex(existingNode.HeapIndex);

                existingNode.TotalEstimatedCost = totalEstimatedDistance;

                this.AddToHeapArray(existingNode);
            }

            /// <summary>
            /// Used when every priority changes at once. An ascending sorted array satisfies the
            /// heap rule that heap[i] is no greater than heap[2i+1] or heap[2i+2], so sorting
            /// rebuilds a valid heap in one step.
            /// </summary>
            public void UpdateAllDistances(Func<IntVector2D, float> distanceFunc)
            {
                // Update the distances of all nodes in this open queue
                for (int i = 0; i < this._heapCount; i++)
                {
                    var node = this._heap[i];

                    node.TotalEstimatedCost = distanceFunc(node.Point);
                }

                // Sorting now puts everything in order, since the comparer
                // uses the latest estimated costs
                Array.Sort(this._heap, 0, this._heapCount, OpenNodeComparer.Instance);

                // Update the indices since we've moved things around
                for (int i = 0; i < this._heapCount; i++)
                {
                    this._heap[i].HeapIndex = i;
                }
            }

            /// <summary>
            /// Returns every queued node to the pool and nulls the used slots; the array keeps its
            /// grown capacity.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < this._heapCount; i++)
                {
                    this.ReleaseOpenNode(this._heap[i]);
                }

                Array.Clear(this._heap, 0, this._heapCount);
                this._heapCount = 0;

                this._nodesByPoint.Clear();
            }

            /// <summary>
            /// Moves the last node into slot i, then sifts it up or down to restore order. For
            /// example, removing the root of [1, 3, 2, 5] moves 5 to slot 0, giving [5, 3, 2]. The
            /// smaller child, 2, then swaps up, giving [2, 3, 5].
            /// </summary>
            private void RemoveAtIndex(int i)
            {
                this._heapCount--;

                this._heap[i] = this._heap[this._heapCount];
	            this._heap[i].HeapIndex = i;

                // Nulling the vacated slot stops it from holding a node that may be handed out
                // again from the pool.
                this._heap[this._heapCount] = null;

                // Sifting up is needed when the moved node is smaller than the parent of slot i,
                // which can happen when i is not the root.
                while (i > 0 && i < this._heapCount && OpenNode.CompareLessThan(this._heap[i], this._heap[(i - 1) / 2]))
                {
                    SwapNodes(ref this._heap[i], ref this._heap[(i - 1) / 2]);
                    i = (i - 1) / 2;
                }

                int index;

                while (true)
                {
                    index = i;
                    // rightIndex is 2i+1 and leftIndex is 2i+2. The two comparisons leave i at the
                    // smallest of the node and its children.
                    var leftIndex = 2*(i + 1);
                    var rightIndex = leftIndex - 1;

                    if (leftIndex < this._heapCount)
                    {
                        if (OpenNode.CompareGreaterThan(this._heap[i], this._heap[rightIndex]))
                        {
                            i = rightIndex;
                        }
                        if (OpenNode.CompareGreaterThan(this._heap[i], this._heap[leftIndex]))
                        {
                            i = leftIndex;
                        }
                    }
                    else if (rightIndex < this._heapCount && 
                        OpenNode.CompareGreaterThan(this._heap[i], this._heap[rightIndex]))
                    {
                        i = rightIndex;
                    }
                    
                    // If neither child is smaller, the node is in place. Otherwise the loop swaps
                    // it down and continues from the child's slot.
                    if (i == index)
                    {
                        break;
                    }

                    // Swap nodes
                    SwapNodes(ref this._heap[i], ref this._heap[index]);
                }
            }

            /// <summary>
            /// Doubles the array when it is full (64, then 128, and so on), places the node at the
            /// end and sifts it up. _heapCount is raised only after the sift, so the capacity check
            /// and the starting slot both use the old count.
            /// </summary>
            private void AddToHeapArray(OpenNode node)
            {
                if (this._heapCount == this._heap.Length)
                {
                    var newArr = new OpenNode[this._heapCount * 2];
                    this._heap.CopyTo(newArr, 0);
                    this._heap = newArr;
                }

                node.HeapIndex = this._heapCount;
                this._heap[this._heapCount] = node;

                int curInd = this._heapCount;

                while (curInd > 0)
                {
                    int parentInd = (curInd - 1) / 2;

                    var parNode = this._heap[parentInd];

                    // A strict comparison, so a node equal to its parent stops below it.
                    if (!OpenNode.CompareLessThan(node, parNode))
                    {
                        break;
                    }

                    // Swap nodes
                    SwapNodes(ref this._heap[curInd], ref this._heap[parentInd]);

                    curInd = parentInd;
                }

                this._heapCount++;
            }

            /// <summary>
            /// When the pool is empty it refills with 64 fresh nodes, then hands one out with its
            /// point and priority set; HeapIndex is set later by AddToHeapArray.
            /// </summary>
            private OpenNode AllocOpenNode(IntVector2D point, float totalEstimatedCost)
            {
                if (this._unusedOpenNodes.Count == 0)
                {
                    for (int i = 0; i < OPEN_NODES_TO_ALLOC; i++)
                    {
                        this._unusedOpenNodes.Enqueue(new OpenNode());
                    }
                }

                var node = this._unusedOpenNodes.Dequeue();

                node.Point = point;
                node.TotalEstimatedCost = totalEstimatedCost;

                return node;
            }

            /// <summary>
            /// The node keeps its old field values until AllocOpenNode overwrites them.
            /// </summary>
            private void ReleaseOpenNode(OpenNode openNode)
            {
                this._unusedOpenNodes.Enqueue(openNode);
            }

            /// <summary>
            /// Swaps the two array slots, then exchanges the nodes' HeapIndex values so each
            /// matches its new slot. UpdateDistance depends on this to find a node.
            /// </summary>
            private static void SwapNodes(ref OpenNode n1, ref OpenNode n2)
            {
                var temp = n1;
                n1 = n2;
                n2 = temp;

                int temp2 = n1.HeapIndex;
                n1.HeapIndex = n2.HeapIndex;
                n2.HeapIndex = temp2;
            }
        }

        /// <summary>
        /// Mutable so that pooled instances can be reused for different cells.
        /// </summary>
        private class OpenNode
        {
            public IntVector2D Point;

            public float TotalEstimatedCost;

            /// <summary>
            /// The node's current slot in the heap array, kept in step by SwapNodes,
            /// AddToHeapArray, RemoveAtIndex and UpdateAllDistances.
            /// </summary>
            public int HeapIndex;

            public OpenNode()
            {

            }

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
        /// Orders nodes by ascending TotalEstimatedCost for Array.Sort in UpdateAllDistances. It
        /// holds no state, so a single shared instance is used.
        /// </summary>
        private class OpenNodeComparer : IComparer<OpenNode>
        {
            private OpenNodeComparer()
            {
            }

            public static readonly OpenNodeComparer Instance = new OpenNodeComparer();

            public int Compare(OpenNode n1, OpenNode n2)
            {
                return n1.TotalEstimatedCost.CompareTo(n2.TotalEstimatedCost);
            }
        }
    }
}
