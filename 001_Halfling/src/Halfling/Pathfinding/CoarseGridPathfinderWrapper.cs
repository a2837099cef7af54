using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Pathfinding
{
	/// <summary>
	/// A pathfinder for large grids that groups cells into coarse regions, searches over those regions first,
	/// and then refines the route cell by cell with an underlying grid pathfinder.
	/// </summary>
	public partial class CoarseGridPathfinderWrapper : IPathfinder<IntVector2D>
    {
        #region Construction

        public CoarseGridPathfinderWrapper(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed, IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder)
        {
	        _coarsePathfinder = new AStarPathfinder<CoarseNode>(SelfProvidingNodeProvider<CoarseNode>.Instance);

	        if (adjacency == null)
		        throw new ArgumentNullException(nameof(adjacency));

	        Init(adjacency.Width, adjacency.Height, diagonalsAllowed, coarseCellSize, gridPathfinder,
		        rect => GridTools.CreateFloodGrid(adjacency, diagonalsAllowed, rect),
		        rect => new AStarGridPathfinder(GridTools.CopyAdjacency(adjacency, rect), diagonalsAllowed));
        }

        public CoarseGridPathfinderWrapper(Fast3DArray<float> costs, IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder)
        {
	        _coarsePathfinder = new AStarPathfinder<CoarseNode>(SelfProvidingNodeProvider<CoarseNode>.Instance);

	        if (costs == null)
		        throw new ArgumentNullException(nameof(costs));

	        if (costs.Width != 4 && costs.Width != 8)
		        throw new ArgumentException("The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs));

	        Init(costs.Height, costs.Depth, costs.Width == 8, coarseCellSize, gridPathfinder,
		        rect => GridTools.CreateFloodGrid(costs, rect),
		        rect => new AStarGridPathfinder(GridTools.CopyCosts(costs, rect)));
        }

        #endregion

        #region Interface reifications

        /// <summary>
        /// We don't fail to reach max iterations because we don't use iterations, so we always return false.
        /// </summary>
        bool IPathfinder<IntVector2D>.DidReachMaxIterations
        {
            get { return false; }
        }

        /// <summary>
        /// Same as calling <see cref="FindShortestPath(IntVector2D, IntVector2D)"/>; the iteration limit is ignored.
        /// </summary>
        IPath<IntVector2D> IPathfinder<IntVector2D>.FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations)
        {
	        return FindShortestPath(start, end);
        }

        /// <summary>
        /// Same as invoking <see cref="FindShortestDistance(IntVector2D, IntVector2D, bool)"/> with true for the third parameter.
        /// </summary>
        float? IPathfinder<IntVector2D>.FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations)
        {
	        return FindShortestDistance(start, end);
        }

        #endregion
        
        #region Public interface

        /// <summary>
        /// Finds the shortest path between two cells by searching over the coarse regions first; the fine path is built cell by cell as the path is traversed.
        /// </summary>
        /// <returns>The path from the start to the end, or null if no path exists between the two locations.</returns>
        public virtual Path FindShortestPath(IntVector2D start, IntVector2D end)
		{
			IntVector2D startCell = CellToCoarseNode(start);
			IntVector2D endCell = CellToCoarseNode(end);
			CoarseRegion startRegion = _coarseRegions[startCell.X, startCell.Y];
			CoarseRegion endRegion = _coarseRegions[endCell.X, endCell.Y];
			IntVector2D startLocal = new IntVector2D(start.X - startCell.X * _coarseCellSize.X, start.Y - startCell.Y * _coarseCellSize.Y);
			IntVector2D endLocal = new IntVector2D(end.X - endCell.X * _coarseCellSize.X, end.Y - endCell.Y * _coarseCellSize.Y);
			ushort startComponentIndex = startRegion.LocalFloodGrid[startLocal.X, startLocal.Y];
			ushort endComponentIndex = endRegion.LocalFloodGrid[endLocal.X, endLocal.Y];
			if (!startRegion.Nodes.TryGetValue(startComponentIndex, out CoarseNode nodeA) || !endRegion.Nodes.TryGetValue(endComponentIndex, out CoarseNode nodeB))
				return null;
			IPath<CoarseNode> coarsePath = _coarsePathfinder.FindShortestPath(nodeA, nodeB, int.MaxValue);

			return coarsePath != null ? new Path(this, start, end, coarsePath) : null;
		}
		
		/// <summary>
		/// Finds the distance from the specified starting <see cref="IntVector2D"/> to the given ending position. If <c>calculateFineDistance</c> is true, 
		/// the sum of fine distances will be returned; otherwise, only the sum of coarse distances are added. In this case, the distance <em>may</em> be imprecise.
		/// </summary>
		/// <returns>The distance from the specified starting position to the end, or null if no path exists between the two locations.</returns>
		public virtual float? FindShortestDistance(IntVector2D start, IntVector2D end, bool calculateFineDistance = true)
		{
			if (calculateFineDistance)
			{
				// Instead of reimplementing complex logic, we simply find the path and then iterate its full length.
				// The logic is the same as searching for a distance, albeit we have to do some allocations that wouldn't be necessary
				// if this were reimplemented
				Path path = FindShortestPath(start, end);
				if (path == null)
					return null;

				while (!path.IsFinished)
					path.GetNextCell();

				return path.CurrentLength;
			}
			
			IntVector2D startCell = CellToCoarseNode(start);
			IntVector2D endCell = CellToCoarseNode(end);
			CoarseRegion startRegion = _coarseRegions[startCell.X, startCell.Y];
			CoarseRegion endRegion = _coarseRegions[endCell.X, endCell.Y];
			IntVector2D startLocal = new IntVector2D(start.X - startCell.X * _coarseCellSize.X, start.Y - startCell.Y * _coarseCellSize.Y);
			IntVector2D endLocal = new IntVector2D(end.X - endCell.X * _coarseCellSize.X, end.Y - endCell.Y * _coarseCellSize.Y);
			ushort startComponentIndex = startRegion.LocalFloodGrid[startLocal.X, startLocal.Y];
			ushort endComponentIndex = endRegion.LocalFloodGrid[endLocal.X, endLocal.Y];
			if (!startRegion.Nodes.TryGetValue(startComponentIndex, out CoarseNode nodeA) || !endRegion.Nodes.TryGetValue(endComponentIndex, out CoarseNode nodeB))
				return null;
			return _coarsePathfinder.FindShortestDistance(nodeA, nodeB, int.MaxValue);
		}

		/// <summary>
		/// Finds the shortest paths from the start to all reachable cells by directly invoking the underlying grid pathfinder.
		/// </summary>
		public virtual IEnumerable<IPath<IntVector2D>> FindAllShortestPaths(IntVector2D start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
		{
			return _gridPathfinder.FindAllShortestPaths(start, returnOnly, maxIterations);
		}

		/// <summary>
		/// Finds the shortest distances from the start to all reachable cells by directly invoking the underlying grid pathfinder.
		/// </summary>
		public virtual IEnumerable<(IntVector2D Node, float Distance)> FindAllShortestDistances(IntVector2D start, Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
		{
			return _gridPathfinder.FindAllShortestDistances(start, returnOnly, maxIterations);
		}
		#endregion
		
		#region Private implementation and control
		
		private partial class CoarseRegion
		{
			public CoarseRegion(Fast2DArray<ushort> localFloodGrid, Dictionary<ushort, CoarseNode> nodes)
			{
				LocalFloodGrid = localFloodGrid;
				Nodes = nodes;
			}
		}

		private void Init(int gridWidth, int gridHeight, bool diagonalsAllowed, IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder, Func<IntRect, Fast2DArray<ushort>> createFloodGrid, Func<IntRect, AStarGridPathfinder> createPathfinder)
		{
			StraightCost = 1.0f;
			DiagonalCost = 1.4142135f;
			_coarseCellSize = coarseCellSize;
			_gridPathfinder = gridPathfinder;

			int coarseWidth = gridWidth / coarseCellSize.X;
			if (coarseWidth * coarseCellSize.X < gridWidth)
				coarseWidth++;

			int coarseHeight = gridHeight / coarseCellSize.Y;
			if (coarseHeight * coarseCellSize.Y < gridHeight)
				coarseHeight++;

			_coarseRegions = new Fast2DArray<CoarseRegion>(coarseWidth, coarseHeight);

			for (int y = 0; y < coarseHeight; y++)
			{
				for (int x = 0; x < coarseWidth; x++)
				{
					_coarseRegions[x, y] = CreateCoarseRegion(x, y, gridWidth, gridHeight, diagonalsAllowed, createFloodGrid);
				}
			}

			for (int y = 0; y < coarseHeight; y++)
			{
				for (int x = 0; x < coarseWidth; x++)
				{
					ConnectNodeToNeighbors(x, y, gridWidth, gridHeight, diagonalsAllowed, createPathfinder);
				}
			}
		}
		
		private CoarseRegion CreateCoarseRegion(int x, int y, int totalGridWidth, int totalGridHeight, bool diagonalsAllowed, Func<IntRect, Fast2DArray<ushort>> createFloodGrid)
		{
			Dictionary<ushort, CoarseNode> nodes = new Dictionary<ushort, CoarseNode>();
			IntRect region = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X, _coarseCellSize.Y);

			region.Right = Mathx.Min(region.Right, totalGridWidth);
			region.Bottom = Mathx.Min(region.Bottom, totalGridHeight);

			Fast2DArray<ushort> subGrid = createFloodGrid(region);
			
			Dictionary<ushort, IntRect> componentBoundsMap = new Dictionary<ushort, IntRect>();
			Dictionary<ushort, HashSet<IntVector2D>> componentCellsMap = new Dictionary<ushort, HashSet<IntVector2D>>();
			
			for (int cy = region.Top; cy < region.Bottom; cy++)
			{
				for (int cx = region.Left; cx < region.Right; cx++)
				{
					ushort componentIndex = subGrid[cx - region.X, cy - region.Y];

					if (componentIndex != 0)
					{
						IntRect cellBounds = new IntRect(cx, cy, 1, 1);

						componentBoundsMap[componentIndex] = componentBoundsMap.TryGetValue(componentIndex, out IntRect existingBounds)
							? IntRect.BoundRects(existingBounds, cellBounds)
							: cellBounds;

						if (!componentCellsMap.TryGetValue(componentIndex, out HashSet<IntVector2D> cells))
						{
							cells = new HashSet<IntVector2D>();
							componentCellsMap.Add(componentIndex, cells);
						}

						cells.Add(new IntVector2D(cx, cy));
					}
				}
			}
			
			foreach (ushort key in componentBoundsMap.Keys)
			{
				IntRect fineBounds = componentBoundsMap[key];
				IntVector2D center = fineBounds.IntCenter;
				HashSet<IntVector2D> componentCells = componentCellsMap[key];
				IntVector2D nodePosition = IntVector2D.Zero;
				float minDistance = float.MaxValue;

				foreach (IntVector2D pos in componentCells)
				{
					float distance = DistanceBetween(pos, center, diagonalsAllowed);

					if (distance < minDistance)
					{
						nodePosition = pos;
						minDistance = distance;
					}
				}
				
				nodes.Add(key, new CoarseNode(this, nodePosition, diagonalsAllowed));
			}
			
			return new CoarseRegion(subGrid, nodes);
		}

		private void ConnectNodeToNeighbors(int x, int y, int totalGridWidth, int totalGridHeight, bool diagonalsAllowed, Func<IntRect, AStarGridPathfinder> createPathfinder)
		{
			// We are going to have to connect the nodes together as if they weren't grouped
			// by a flood grid, so we must use a true pathfinder for this
			foreach (CoarseNode node in _coarseRegions[x, y].Nodes.Values)
			{
				if (x < _coarseRegions.Width - 1)
				{
					// Connect to node on the immediate right
					IntRect searchRange = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y);

					searchRange.Right = Mathx.Min(searchRange.Right, totalGridWidth);
					searchRange.Bottom = Mathx.Min(searchRange.Bottom, totalGridHeight);

					IntVector2D relativeOurLocation = new IntVector2D(node.Location.X - searchRange.X, node.Location.Y - searchRange.Y);
					AStarGridPathfinder pathfinder = createPathfinder(searchRange);

					foreach (CoarseNode potentialNode in _coarseRegions[x + 1, y].Nodes.Values)
					{
						TryConnectNodes(searchRange.Location, relativeOurLocation, pathfinder, node, potentialNode);
					}
				}

				if (y < _coarseRegions.Height - 1)
				{
					// Connect to node on the immediate bottom
					IntRect searchRange = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X, _coarseCellSize.Y * 2);

					searchRange.Right = Mathx.Min(searchRange.Right, totalGridWidth);
					searchRange.Bottom = Mathx.Min(searchRange.Bottom, totalGridHeight);
					
					IntVector2D relativeOurLocation = new IntVector2D(node.Location.X - searchRange.X, node.Location.Y - searchRange.Y);
					AStarGridPathfinder pathfinder = createPathfinder(searchRange);

					foreach (CoarseNode potentialNode in _coarseRegions[x, y + 1].Nodes.Values)
					{
						TryConnectNodes(searchRange.Location, relativeOurLocation, pathfinder, node, potentialNode);
					}
				}

				if (diagonalsAllowed && x > 0 && y < _coarseRegions.Height - 1)
				{
					// Connect to node on the bottom-left downward diagonal
					IntRect searchRange = new IntRect((x - 1) * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y * 2);

					searchRange.Right = Mathx.Min(searchRange.Right, totalGridWidth);
					searchRange.Bottom = Mathx.Min(searchRange.Bottom, totalGridHeight);
					
					IntVector2D relativeOurLocation = new IntVector2D(node.Location.X - searchRange.X, node.Location.Y - searchRange.Y);
					AStarGridPathfinder pathfinder = createPathfinder(searchRange);
					
					foreach (CoarseNode potentialNode in _coarseRegions[x - 1, y + 1].Nodes.Values)
					{
						TryConnectNodes(searchRange.Location, relativeOurLocation, pathfinder, node, potentialNode);
					}
				}

				if (diagonalsAllowed && x < _coarseRegions.Width - 1 && y < _coarseRegions.Height - 1)
				{
					// Connect to node on the bottom-right downward diagonal
					IntRect searchRange = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y * 2);

					searchRange.Right = Mathx.Min(searchRange.Right, totalGridWidth);
					searchRange.Bottom = Mathx.Min(searchRange.Bottom, totalGridHeight);

					IntVector2D relativeOurLocation = new IntVector2D(node.Location.X - searchRange.X, node.Location.Y - searchRange.Y);
					AStarGridPathfinder pathfinder = createPathfinder(searchRange);
					
					foreach (CoarseNode potentialNode in _coarseRegions[x + 1, y + 1].Nodes.Values)
					{
						TryConnectNodes(searchRange.Location, relativeOurLocation, pathfinder, node, potentialNode);
					}
				}
			}
		}

		private static void TryConnectNodes(IntVector2D offset, IntVector2D relOurLoc, AStarGridPathfinder pathfinder, CoarseNode node, CoarseNode potentialNode)
		{
			IntVector2D relativeLocation = new IntVector2D(potentialNode.Location.X - offset.X, potentialNode.Location.Y - offset.Y);
			
			CompletedGridPath path = pathfinder.FindShortestPath(relOurLoc, relativeLocation, int.MaxValue);

			if (path != null)
			{
				node.AddNeighbor(potentialNode, path.TotalLength);
				potentialNode.AddNeighbor(node, path.TotalLength);
			}
		}

		private float DistanceBetween(IntVector2D point1, IntVector2D point2, bool diagonalsAllowed)
		{
			return GridTools.CalcGridDistanceBetween(point1, point2, diagonalsAllowed, StraightCost, DiagonalCost);
		}
		
		private IntVector2D CellToCoarseNode(IntVector2D cell)
		{
			return new IntVector2D(cell.X / _coarseCellSize.X, cell.Y / _coarseCellSize.Y);
		}
		
		#endregion
		
        /// <summary>
        /// A path produced by <see cref="CoarseGridPathfinderWrapper"/>. It follows the coarse path node by node
        /// and recalculates the fine-grained path with the underlying grid pathfinder whenever it enters a new coarse cell.
        /// </summary>
        public partial class Path : IPath<IntVector2D>
        {
            #region Persistent public members

            IntVector2D IPath<IntVector2D>.CurrentNode { get { return CurrentCell; } }

            /// <summary>
            /// Retrieves the current cell in the path that the reader representing this instance is at.
            /// </summary>
            /// <exception cref="InconsistentGridException">
            /// Thrown when an error occured within the wrapper and no fine-grained path is available.
			/// </exception>
            public IntVector2D CurrentCell
            {
                get
                {
                    if (_gridPath != null)
                        return _gridPath.CurrentNode;

                    throw new InconsistentGridException();
                }
            }

            /// <summary>
            /// Determines if the path has been completed; this occurs when <see cref="GetNextCell"/> has been invoked so many times
            /// that the path has no subsequent nodes.
            /// </summary>
            public bool IsFinished
            {
                get { return _coarsePath.IsFinished && _gridPath.IsFinished; }
            }
            
            #endregion
            
            #region Internal implementation and control

            internal Path(CoarseGridPathfinderWrapper owner, IntVector2D start, IntVector2D end, IPath<CoarseNode> coarsePath)
            {
	            _owner = owner;
	            _coarsePath = coarsePath;
	            _end = end;

	            _prevCoarseNode = _coarsePath.CurrentNode;

	            for (int i = 0; i < 2 && !_coarsePath.IsFinished; i++)
	            {
		            _prevCoarseNode = _coarsePath.CurrentNode;
		            _coarsePath.GetNextNode();
	            }
	            
	            if (_coarsePath.IsFinished)
					_gridPath  = _owner._gridPathfinder.FindShortestPath(start, end, int.MaxValue); // We're finished already?! Paths must have  reached start of the same coarse cell
	            else
		            _gridPath = _owner._gridPathfinder.FindShortestPath(start, _coarsePath.CurrentNode.Location, int.MaxValue);
            }
            
            IntVector2D IPath<IntVector2D>.GetNextNode()
            {
            	return GetNextCell();
            }

            /// <summary>
            /// Advances to the next node in the path and returns the newly current node. Invoking this method until <see cref="IsFinished"/>
            /// is true traverses the whole path. (If you want to know the path length, see <see cref="CurrentLength"/>.)
            /// </summary>
            /// <exception cref="InvalidOperationException"><see cref="IsFinished"/> is true, and thus there are no nodes left to traverse.</exception>
            /// <exception cref="InconsistentGridException">
			/// Thrown when an error occured within the wrapper and no fine-grained path is available.
			/// </exception>
            public IntVector2D GetNextCell()
            {
	            if (IsFinished)
		            throw new InvalidOperationException("The path has been finished; there is no next cell to retrieve.");
	            
	            float d1 = _gridPath.CurrentLength;
	            _gridPath.GetNextNode();
	            float d2 = _gridPath.CurrentLength;

				CurrentLength += (d2 - d1);

				IntVector2D currentGridPos = _owner.CellToCoarseNode(_gridPath.CurrentNode);
				IntVector2D prevCoarsePos = _owner.CellToCoarseNode(_prevCoarseNode.Location);
				bool advancedCoarse = false;

				for (;;)
				{
					if (_coarsePath.IsFinished || (currentGridPos != prevCoarsePos && currentGridPos != _owner.CellToCoarseNode(_coarsePath.CurrentNode.Location) && !_gridPath.IsFinished))
						break;
					
					_prevCoarseNode = _coarsePath.CurrentNode;
		            prevCoarsePos = _owner.CellToCoarseNode(_prevCoarseNode.Location);
		            _coarsePath.GetNextNode();
		            advancedCoarse = true;
				}
				
				// We just went to a new coarse cell position; we need to recalculate the fine-grained path
				if (advancedCoarse)
				{
					// Just finished; path from current position to the end
					if (_coarsePath.IsFinished)
						_gridPath  = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _end, int.MaxValue);
					else
						_gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _coarsePath.CurrentNode.Location, int.MaxValue);
				}
				
				return CurrentCell;

			}
			
            #endregion
        }

		public class InconsistentGridException : InvalidOperationException
		{
			public InconsistentGridException()
			{
			}

			public InconsistentGridException(string message) : base(message)
			{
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
			
			IEnumerable<CoarseNode> ISelfProvidingNode<CoarseNode>.GetAdjacentNodes()
			{
				return _neighbors.Keys;
			}

			float ISelfProvidingNode<CoarseNode>.GetDistanceTo(CoarseNode node)
			{
				return _neighbors[node];
			}

			float ISelfProvidingNode<CoarseNode>.EstimateDistanceTo(CoarseNode node)
			{
				return _cgpw.DistanceBetween(Location, node.Location, _diagonalsAllowed);
			}
		}
	}
}
