using Halfling.Geometry;
using Halfling.Performance;
using System;
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// An IPathfinder which wraps an IPathfinder operating on a grid in order to provide better performance
    /// for narrow pathfinding queries. This is done by splitting the grid into smaller regions, "coarse regions"
    /// defined by a size parameter. There are build costs, including memory costs, associated with the
    /// initial construction of the wrapping pathfinder. For this reason, you may only want to use this pathfinder
    /// for the same grid.
    /// </summary>
    public partial class CoarseGridPathfinderWrapper : IPathfinder<IntVector2D>
    {
        protected readonly AStarPathfinder<CoarseNode> _coarsePathfinder = new AStarPathfinder<CoarseNode>(SelfProvidingNodeProvider<CoarseNode>.Instance);

        bool IPathfinder<IntVector2D>.DidReachMaxIterations => false;

        /// <summary>
        /// Initializes a new CoarseGridPathfinderWrapper. This operation is relatively expensive for larger grids.
        /// </summary>
        /// <param name="adjacency">The grid which will be operated on. Must be intact and equivalent to the grid of gridPathfinder
        /// for the length of the operation.</param>
        /// <param name="diagonalsAllowed">True to allow pathfinding to paths of length sqrt(2) which move diagonally. Should be
        /// consistant with the states of gridPathfinder and the specified adjacency flags.</param>
        /// <param name="coarseCellSize">The size of the coarse cells with which to break up the grid with. A good choice is between
        /// 4x4 and 16x16. A smaller value means faster narrow-range pathfinding and slightly slower broad-range pathfinding; the
        /// opposite is true for a larger value.</param>
        /// <param name="gridPathfinder">An IPathfinder which is responsible for generating precise paths through a coarse cell region. May
        /// be pooled and reused for multiple CoarseGridPathfinderWrapper instances. May not be the same IPathfinder instance as this
        /// CoarseGridPathfinderWrapper. Must be consistent with the grid of this CoarseGridPathfinderWrapper for the duration of its
        /// usage.</param>
        public CoarseGridPathfinderWrapper(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed, IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder)
        {
            if (adjacency == null) throw new ArgumentNullException(nameof(adjacency));

            Init(
                adjacency.Width, adjacency.Height,
                diagonalsAllowed,
                coarseCellSize,
                gridPathfinder,
                rect => GridTools.CreateFloodGrid(adjacency, diagonalsAllowed, rect),
                rect => new AStarGridPathfinder(GridTools.CopyAdjacency(adjacency, rect), diagonalsAllowed));
        }

        /// <summary>
        /// Initializes a new CoarseGridPathfinderWrapper. This operation is relatively expensive for larger grids.
        /// </summary>
        /// <param name="costs">The grid of costs which will be operated on. Must be intact and equivalent to the grid of gridPathfinder
        /// for the length of the operation. The first dimension must have a length of 4, or 8 if diagonals are allowed.</param>
        /// <param name="coarseCellSize">The size of the coarse cells with which to break up the grid with. A good choice is between
        /// 4x4 and 16x16. A smaller value means faster narrow-range pathfinding and slightly slower broad-range pathfinding; the
        /// opposite is true for a larger value.</param>
        /// <param name="gridPathfinder">An IPathfinder which is responsible for generating precise paths through a coarse cell region. May
        /// be pooled and reused for multiple CoarseGridPathfinderWrapper instances. May not be the same IPathfinder instance as this
        /// CoarseGridPathfinderWrapper. Must be consistent with the grid of this CoarseGridPathfinderWrapper for the duration of its
        /// usage.</param>
        public CoarseGridPathfinderWrapper(Fast3DArray<float> costs, IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder)
        {
            if (costs == null) throw new ArgumentNullException(nameof(costs));
            if (costs.Width != 4 && costs.Width != 8) throw new ArgumentException("The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs));

            Init(
                costs.Height, costs.Depth,
                costs.Width == 8,
                coarseCellSize,
                gridPathfinder,
                rect => GridTools.CreateFloodGrid(costs, rect),
                rect => new AStarGridPathfinder(GridTools.CopyCosts(costs, rect)));
        }

        private void Init(
            int gridWidth, int gridHeight,
            bool diagonalsAllowed,
            IntVector2D coarseCellSize,
            IPathfinder<IntVector2D> gridPathfinder,
            Func<IntRect, Fast2DArray<ushort>> createFloodGrid,
            Func<IntRect, AStarGridPathfinder> createPathfinder)
        {
            StraightCost = 1f;
            DiagonalCost = (float)Math.Sqrt(2);
            _coarseCellSize = coarseCellSize;
            _gridPathfinder = gridPathfinder;

            var regionWidth = gridWidth / coarseCellSize.X;
            if (regionWidth * coarseCellSize.X < gridWidth) regionWidth++;
            var regionHeight = gridHeight / coarseCellSize.Y;
            if (regionHeight * coarseCellSize.Y < gridHeight) regionHeight++;
            _coarseRegions = new Fast2DArray<CoarseRegion>(regionWidth, regionHeight);

            for (int y = 0; y < regionHeight; y++)
            {
                for (int x = 0; x < regionWidth; x++)
                {
                    _coarseRegions[x, y] = CreateCoarseRegion(x, y, gridWidth, gridHeight, diagonalsAllowed, createFloodGrid);
                }
            }
            for (int y = 0; y < regionHeight; y++)
            {
                for (int x = 0; x < regionWidth; x++)
                {
                    ConnectNodeToNeighbors(x, y, gridWidth, gridHeight, diagonalsAllowed, createPathfinder);
                }
            }
        }

        IPath<IntVector2D> IPathfinder<IntVector2D>.FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations)
            => FindShortestPath(start, end);

        /// <summary>
        /// Finds the shortest path between start and end on the static grid. You can iterate over the results, which is a
        /// custom iterator located in the Path class, to efficiently discover the path without allocating any memory for it.
        /// </summary>
        public virtual Path FindShortestPath(IntVector2D start, IntVector2D end)
        {
            var startCoarse = CellToCoarseNode(start);
            var endCoarse = CellToCoarseNode(end);
            var startCoarseRegion = _coarseRegions[startCoarse.X, startCoarse.Y];
            var endCoarseRegion = _coarseRegions[endCoarse.X, endCoarse.Y];
            var startLocal = new IntVector2D(start.X - startCoarse.X * _coarseCellSize.X, start.Y - startCoarse.Y * _coarseCellSize.Y);
            var endLocal = new IntVector2D(end.X - endCoarse.X * _coarseCellSize.X, end.Y - endCoarse.Y * _coarseCellSize.Y);
            var startNLK = startCoarseRegion.LocalFloodGrid[startLocal.X, startLocal.Y];
            var endNLK = endCoarseRegion.LocalFloodGrid[endLocal.X, endLocal.Y];
            var startNode = startCoarseRegion.Nodes[startNLK];
            var endNode = endCoarseRegion.Nodes[endNLK];

            var path = _coarsePathfinder.FindShortestPath(startNode, endNode, int.MaxValue);
            if (path == null)
                return null;
            return new Path(this, start, end, path);
        }

        float? IPathfinder<IntVector2D>.FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations)
            => FindShortestDistance(start, end);
        /// <summary>
        /// Finds the length of the shortest path between start and end on the static grid.
        /// </summary>
        /// <param name="calculateFineDistance">True to walk the full path generated in the same manner as FindShortestPath
        /// and return its length. This will yield more accurate results but less efficient pathfinding. Set to false to get
        /// faster results, measured only between coarse nodes, which are much less accurate for short-distance queries.</param>
        public virtual float? FindShortestDistance(IntVector2D start, IntVector2D end, bool calculateFineDistance = true)
        {
            if (calculateFineDistance)
            {
                var path = FindShortestPath(start, end);
                if (path == null)
                    return null;
                while (!path.IsFinished)
                    path.GetNextCell();
                return path.CurrentLength;
            }
            else
            {
                var startCoarse = CellToCoarseNode(start);
                var endCoarse = CellToCoarseNode(end);
                var startCoarseRegion = _coarseRegions[startCoarse.X, startCoarse.Y];
                var endCoarseRegion = _coarseRegions[endCoarse.X, endCoarse.Y];
                var startLocal = new IntVector2D(start.X - startCoarse.X * _coarseCellSize.X, start.Y - startCoarse.Y * _coarseCellSize.Y);
                var endLocal = new IntVector2D(end.X - endCoarse.X * _coarseCellSize.X, end.Y - endCoarse.Y * _coarseCellSize.Y);
                var startNLK = startCoarseRegion.LocalFloodGrid[startLocal.X, startLocal.Y];
                var endNLK = endCoarseRegion.LocalFloodGrid[endLocal.X, endLocal.Y];
                var startNode = startCoarseRegion.Nodes[startNLK];
                var endNode = endCoarseRegion.Nodes[endNLK];

                return _coarsePathfinder.FindShortestDistance(startNode, endNode, int.MaxValue);
            }
        }

        public virtual IEnumerable<IPath<IntVector2D>> FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
            => _gridPathfinder.FindAllShortestPaths(start, returnOnly, maxIterations);
        public virtual IEnumerable<(IntVector2D Node, float Distance)> FindAllShortestDistances(IntVector2D start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
            => _gridPathfinder.FindAllShortestDistances(start, returnOnly, maxIterations);

        private CoarseRegion CreateCoarseRegion(int x, int y, int totalGridWidth, int totalGridHeight, bool diagonalsAllowed, Func<IntRect, Fast2DArray<ushort>> createFloodGrid)
        {
            // Initialize the nodes
            var nodes = new Dictionary<ushort, CoarseNode>();
            var rect = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X, _coarseCellSize.Y);
            rect.Right = Mathx.Min(rect.Right, totalGridWidth);
            rect.Bottom = Mathx.Min(rect.Bottom, totalGridHeight);
            var floodGrid = createFloodGrid(rect);
            var nodeReachableRects = new Dictionary<ushort, IntRect>();
            var nodeLocs = new Dictionary<ushort, HashSet<IntVector2D>>();
            for (int globalY = rect.Top; globalY < rect.Bottom; globalY++)
            {
                for (int globalX = rect.Left; globalX < rect.Right; globalX++)
                {
                    var nlk = floodGrid[globalX - rect.X, globalY - rect.Y];
                    if (nlk != 0)
                    {
                        var singleRect = new IntRect(globalX, globalY, 1, 1);
                        IntRect oldRect;
                        var reach = nodeReachableRects.TryGetValue(nlk, out oldRect) ? IntRect.BoundRects(oldRect, singleRect) : singleRect;
                        nodeReachableRects[nlk] = reach;
                        HashSet<IntVector2D> locs;
                        if (!nodeLocs.TryGetValue(nlk, out locs))
                        {
                            locs = new HashSet<IntVector2D>();
                            nodeLocs.Add(nlk, locs);
                        }
                        locs.Add(new IntVector2D(globalX, globalY));
                    }
                }
            }

            var keys = nodeReachableRects.Keys;
            foreach (var key in keys)
            {
                var reachableRect = nodeReachableRects[key];
                IntVector2D pos = reachableRect.IntCenter;
                HashSet<IntVector2D> locs = nodeLocs[key];
                IntVector2D closestLoc = IntVector2D.Zero;
                var minDist = float.MaxValue;
                foreach (var loc in locs)
                {
                    var dist = DistanceBetween(loc, pos, diagonalsAllowed);
                    if (dist < minDist)
                    {
                        closestLoc = loc;
                        minDist = dist;
                    }
                }

                nodes.Add(key, new CoarseNode(this, closestLoc, diagonalsAllowed));
            }

            return new CoarseRegion(floodGrid, nodes);
        }

        private void ConnectNodeToNeighbors(int x, int y, int totalGridWidth, int totalGridHeight, bool diagonalsAllowed, Func<IntRect, AStarGridPathfinder> createPathfinder)
        {
            foreach (var node in _coarseRegions[x, y].Nodes.Values)
            {
                // Connect horizontally
                if (x < _coarseRegions.Width - 1)
                {
                    var rect = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y);
                    rect.Right = Mathx.Min(rect.Right, totalGridWidth);
                    rect.Bottom = Mathx.Min(rect.Bottom, totalGridHeight);
                    var relativeLoc = new IntVector2D(node.Location.X - rect.X, node.Location.Y - rect.Y);
                    var pathfinder = createPathfinder(rect);
                    foreach (var potentialNode in _coarseRegions[x + 1, y].Nodes.Values)
                    {
                        TryConnectNodes(rect.Location, relativeLoc, pathfinder, node, potentialNode);
                    }
                }

                // Connect vertically
                if (y < _coarseRegions.Height - 1)
                {
                    var rect = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X, _coarseCellSize.Y * 2);
                    rect.Right = Mathx.Min(rect.Right, totalGridWidth);
                    rect.Bottom = Mathx.Min(rect.Bottom, totalGridHeight);
                    var relativeLoc = new IntVector2D(node.Location.X - rect.X, node.Location.Y - rect.Y);
                    var pathfinder = createPathfinder(rect);
                    foreach (var potentialNode in _coarseRegions[x, y + 1].Nodes.Values)
                    {
                        TryConnectNodes(rect.Location, relativeLoc, pathfinder, node, potentialNode);
                    }
                }

                // Connect down and to left
                if (diagonalsAllowed && x > 0 && y < _coarseRegions.Height - 1)
                {
                    var rect = new IntRect((x - 1) * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y * 2);
                    rect.Right = Mathx.Min(rect.Right, totalGridWidth);
                    rect.Bottom = Mathx.Min(rect.Bottom, totalGridHeight);
                    var relativeLoc = new IntVector2D(node.Location.X - rect.X, node.Location.Y - rect.Y);
                    var pathfinder = createPathfinder(rect);
                    foreach (var potentialNode in _coarseRegions[x - 1, y + 1].Nodes.Values)
                    {
                        TryConnectNodes(rect.Location, relativeLoc, pathfinder, node, potentialNode);
                    }
                }

                // Connect down and to right
                if (diagonalsAllowed && x < _coarseRegions.Width - 1 && y < _coarseRegions.Height - 1)
                {
                    var rect = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y * 2);
                    rect.Right = Mathx.Min(rect.Right, totalGridWidth);
                    rect.Bottom = Mathx.Min(rect.Bottom, totalGridHeight);
                    var relativeLoc = new IntVector2D(node.Location.X - rect.X, node.Location.Y - rect.Y);
                    var pathfinder = createPathfinder(rect);
                    foreach (var potentialNode in _coarseRegions[x + 1, y + 1].Nodes.Values)
                    {
                        TryConnectNodes(rect.Location, relativeLoc, pathfinder, node, potentialNode);
                    }
                }
            }
        }

        private static void TryConnectNodes(IntVector2D offset, IntVector2D relOurLoc, AStarGridPathfinder pathfinder, CoarseNode node, CoarseNode potentialNode)
        {
            var relTheirLoc = new IntVector2D(potentialNode.Location.X - offset.X, potentialNode.Location.Y - offset.Y);
            var path = pathfinder.FindShortestPath(relOurLoc, relTheirLoc, int.MaxValue);
            if (path != null)
            {
                node.AddNeighbor(potentialNode, path.TotalLength);
                potentialNode.AddNeighbor(node, path.TotalLength);
            }
        }

        private float DistanceBetween(IntVector2D point1, IntVector2D point2, bool diagonalsAllowed)
            => GridTools.CalcGridDistanceBetween(point1, point2, diagonalsAllowed, StraightCost, DiagonalCost);
        private IntVector2D CellToCoarseNode(IntVector2D cell)
            => new IntVector2D(cell.X / _coarseCellSize.X, cell.Y / _coarseCellSize.Y);

        #region Path

        /// <summary>
        /// A path (route) from a starting IntVector2D to an ending IntVector2D across the grid of a CoarseGridPathfinderWrapper.
        /// </summary>
        public partial class Path : IPath<IntVector2D>
        {
            IntVector2D IPath<IntVector2D>.CurrentNode => CurrentCell;

            /// <summary>
            /// The current location in the pathfinding grid of this path.
            /// </summary>
            public IntVector2D CurrentCell
            {
                get
                {
                    if (_gridPath != null)
                        return _gridPath.CurrentNode;
                    else throw new InconsistentGridException();
                }
            }

            /// <summary>
            /// Whether or not this path is finished. The path is considered finished when both the coarse path and the current grid path are finished.
            /// </summary>
            public bool IsFinished => _coarsePath.IsFinished && _gridPath.IsFinished;

            internal Path(CoarseGridPathfinderWrapper owner, IntVector2D start, IntVector2D end, IPath<CoarseNode> coarsePath)
            {
                _owner = owner;
                _coarsePath = coarsePath;
                _end = end;
                _prevCoarseNode = _coarsePath.CurrentNode;

                // Move up to two nodes forwards along the coarse path
                for (int i = 0; i < 2 && !_coarsePath.IsFinished; i++)
                {
                    _prevCoarseNode = _coarsePath.CurrentNode;
                    _coarsePath.GetNextNode();
                }

                if (_coarsePath.IsFinished)
                {
                    _gridPath = _owner._gridPathfinder.FindShortestPath(start, end, int.MaxValue);
                }
                else
                {
                    _gridPath = _owner._gridPathfinder.FindShortestPath(start, _coarsePath.CurrentNode.Location, int.MaxValue);
                }
            }

            IntVector2D IPath<IntVector2D>.GetNextNode() => GetNextCell();
            /// <summary>
            /// Moves to the next cell in the path.
            /// </summary>
            public IntVector2D GetNextCell()
            {
                if (IsFinished)
                    throw new InvalidOperationException("The path has been finished; there is no next cell to retrieve.");

                float length1 = _gridPath.CurrentLength;
                _gridPath.GetNextNode();
                float length2 = _gridPath.CurrentLength;
                CurrentLength += length2 - length1;

                var gridPathCell = _owner.CellToCoarseNode(_gridPath.CurrentNode);
                var prevCoarseNodeCell = _owner.CellToCoarseNode(_prevCoarseNode.Location);

                bool swappedPaths = false;
                while (!_coarsePath.IsFinished && (gridPathCell == prevCoarseNodeCell || gridPathCell == _owner.CellToCoarseNode(_coarsePath.CurrentNode.Location) || _gridPath.IsFinished))
                {
                    _prevCoarseNode = _coarsePath.CurrentNode;
                    prevCoarseNodeCell = _owner.CellToCoarseNode(_prevCoarseNode.Location);
                    _coarsePath.GetNextNode();
                    swappedPaths = true;
                }

                if (swappedPaths)
                {
                    if (_coarsePath.IsFinished)
                    {
                        _gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _end, int.MaxValue);
                    }
                    else
                    {
                        _gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _coarsePath.CurrentNode.Location, int.MaxValue);
                    }
                }

                return CurrentCell;
            }
        }
        #endregion

        /// <summary>
        /// An exception which indicates that a path no longer has a consistent grid path to follow.
        /// </summary>
        public class InconsistentGridException : InvalidOperationException
        {
            public InconsistentGridException() { }
            public InconsistentGridException(string message) : base(message) { }
        }

        private partial class CoarseRegion
        {
            public CoarseRegion(Fast2DArray<ushort> localFloodGrid, Dictionary<ushort, CoarseNode> nodes)
            {
                LocalFloodGrid = localFloodGrid;
                Nodes = nodes;
            }
        }

        public partial class CoarseNode : ISelfProvidingNode<CoarseNode>
        {
            internal CoarseNode(CoarseGridPathfinderWrapper cgwp, IntVector2D location, bool diagonalsAllowed)
            {
                _neighbors = new Dictionary<CoarseNode, float>();
                _cgpw = cgwp;
                Location = location;
                _diagonalsAllowed = diagonalsAllowed;
            }

            internal void AddNeighbor(CoarseNode node, float dist)
            {
                _neighbors.Add(node, dist);
            }

            IEnumerable<CoarseNode> ISelfProvidingNode<CoarseNode>.GetAdjacentNodes() => _neighbors.Keys;
            float ISelfProvidingNode<CoarseNode>.GetDistanceTo(CoarseNode node) => _neighbors[node];
            float ISelfProvidingNode<CoarseNode>.EstimateDistanceTo(CoarseNode node) => _cgpw.DistanceBetween(Location, node.Location, _diagonalsAllowed);
        }
    }
}
