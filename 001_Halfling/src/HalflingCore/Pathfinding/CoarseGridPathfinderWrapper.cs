using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Performance;

// ReSharper disable InconsistentNaming

namespace Halfling.Pathfinding
{
  /// <summary>
  /// This class speeds up pathfinding by wrapping a grid pathfinder.
  /// </summary>
  /// <remarks>
  /// <para>
  /// It divides the grid up into "coarse cells", each containing a smaller, regular grid.
  /// Before making the path, it checks which coarse cells the path will pass through, 
  /// and limits the grids it passes to the actual pathfinder to those coarse cells.
  /// The size of these coarse cells are determined by the chunk size parameter.
  /// </para>
  /// <para>
  /// The coarse cell grid is laid over the original grid, so the original grid can be sliced up
  /// accordingly without losing data. A flood fill is also used to find out whether the coarse
  /// sub-grid contains separate contiguous areas.
  /// </para>
  /// </remarks>
  public class CoarseGridPathfinderWrapper : IPathfinder<IntVector2D>
  {
    private IPathfinder<IntVector2D> _gridPathfinder;
    private IntVector2D _coarseCellSize;
    private Fast2DArray<CoarseRegion> _coarseRegions;
    private readonly IPathfinder<CoarseNode> _coarsePathfinder =
      new AStarPathfinder<CoarseNode>(SelfProvidingNodeProvider<CoarseNode>.Instance);

    public CoarseGridPathfinderWrapper(
      Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed,
      IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder)
    {
      if (adjacency == null)
        throw new ArgumentNullException(nameof(adjacency));

      Init(adjacency.Width, adjacency.Height, diagonalsAllowed, coarseCellSize, gridPathfinder,
        rect => GridTools.CreateFloodGrid(adjacency, diagonalsAllowed, rect),
        rect => new AStarGridPathfinder(GridTools.CopyAdjacency(adjacency, rect), diagonalsAllowed));
    }

    ///<exception cref="ArgumentException">The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.</exception>
    public CoarseGridPathfinderWrapper(Fast3DArray<float> costs, IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder)
    {
      if (costs == null)
        throw new ArgumentNullException(nameof(costs));
      if (costs.Width != 4 && costs.Width != 8)
        throw new ArgumentException("The first dimension of the specified costs array must " +
                                    "have a length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs));

      Init(costs.Height, costs.Depth, costs.Width == 8, coarseCellSize, gridPathfinder,
        rect => GridTools.CreateFloodGrid(costs, rect),
        rect => new AStarGridPathfinder(GridTools.CopyCosts(costs, rect)));
    }

    private void Init(int gridWidth, int gridHeight, bool diagonalsAllowed,
      IntVector2D coarseCellSize, IPathfinder<IntVector2D> gridPathfinder, 
      Func<IntRect, Fast2DArray<ushort>> createFloodGrid, Func<IntRect, AStarGridPathfinder> createPathfinder)
    {
      StraightCost = 1.0f;
      DiagonalCost = (float)Math.Sqrt(2.0);

      _coarseCellSize = coarseCellSize;
      _gridPathfinder = gridPathfinder;

      int xCellCount = gridWidth / coarseCellSize.X;
      if (xCellCount * coarseCellSize.X < gridWidth) xCellCount++;
      int yCellCount = gridHeight / coarseCellSize.Y;
      if (yCellCount * coarseCellSize.Y < gridHeight) yCellCount++;
      _coarseRegions = new Fast2DArray<CoarseRegion>(xCellCount, yCellCount);

      for (int y = 0; y < yCellCount; y++)
      for (int x = 0; x < xCellCount; x++)
        _coarseRegions[x, y] = CreateCoarseRegion(x, y, gridWidth, gridHeight, diagonalsAllowed, createFloodGrid);

      for (int y = 0; y < yCellCount; y++)
      for (int x = 0; x < xCellCount; x++)
        ConnectNodeToNeighbors(x, y, gridWidth, gridHeight, diagonalsAllowed, createPathfinder);
    }

    /// <summary>
    /// The cost of moving in a straight direction (up, down, left, or right).
    /// </summary>
    public float StraightCost { get; set; }

    /// <summary>
    /// The cost of moving in a diagonal direction.
    /// </summary>
    public float DiagonalCost { get; set; }

    #region IPathfinder implementations

    bool IPathfinder<IntVector2D>.DidReachMaxIterations => false;

    /// <summary>
    /// Finds the shortest path through the pathfinder's grid.
    /// </summary>
    /// <param name="start">The cell to start at.</param>
    /// <param name="end">The cell to seek.</param>
    /// <param name="maxIterations">Not used.</param>
    /// <returns>An object which can be used to find the next location on the path.</returns>
    IPath<IntVector2D> IPathfinder<IntVector2D>.FindShortestPath(IntVector2D start, IntVector2D end, int maxIterations)
    {
      return FindShortestPath(start, end);
    }

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Finds the shortest path through the pathfinder's grid.
    /// </summary>
    /// <param name="start">The cell to start at.</param>
    /// <param name="end">The cell to seek.</param>
    /// <returns>An object which can be used to find the next location on the path.</returns>
    public virtual Path FindShortestPath(IntVector2D start, IntVector2D end)
    {
      var coarseStart = CellToCoarseNode(start);
      var coarseEnd = CellToCoarseNode(end);
      var startRegion = _coarseRegions[coarseStart.X, coarseStart.Y];
      var endRegion = _coarseRegions[coarseEnd.X, coarseEnd.Y];
      var startLoc = new IntVector2D(start.X - coarseStart.X * _coarseCellSize.X, start.Y - coarseStart.Y * _coarseCellSize.Y);
      var endLoc = new IntVector2D(end.X - coarseEnd.X * _coarseCellSize.X, end.Y - coarseEnd.Y * _coarseCellSize.Y);
      var startId = startRegion.LocalFloodGrid[startLoc.X, startLoc.Y];
      var endId = endRegion.LocalFloodGrid[endLoc.X, endLoc.Y];
      if (!startRegion.Nodes.TryGetValue(startId, out var coarseStartNode) || !endRegion.Nodes.TryGetValue(endId, out var coarseEndNode))
        return null;
      var coarsePath = _coarsePathfinder.FindShortestPath(coarseStartNode, coarseEndNode, int.MaxValue);
      if (coarsePath == null)
        return null;

      return new Path(this, start, end, coarsePath);
    }

    float? IPathfinder<IntVector2D>.FindShortestDistance(IntVector2D start, IntVector2D end, int maxIterations)
    {
      return FindShortestDistance(start, end, true);
    }

    /// <summary>
    /// Finds the cost of the shortest path through the pathfinder's grid.
    /// </summary>
    /// <param name="start">The cell to start at.</param>
    /// <param name="end">The cell to seek.</param>
    /// <param name="calculateFineDistance">Whether or not to use high-granularity pathfinding to calculate the distance as opposed to augmenting the calculated coarse
    /// region parameters.</param>
    /// <returns>How far it is from the starting to ending cell, if a path exists between them. If no path exists, then
    /// this method returns NULL.</returns>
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

      var coarseStart = CellToCoarseNode(start);
      var coarseEnd = CellToCoarseNode(end);
      var startRegion = _coarseRegions[coarseStart.X, coarseStart.Y];
      var endRegion = _coarseRegions[coarseEnd.X, coarseEnd.Y];
      var startLoc = new IntVector2D(start.X - coarseStart.X * _coarseCellSize.X, start.Y - coarseStart.Y * _coarseCellSize.Y);
      var endLoc = new IntVector2D(end.X - coarseEnd.X * _coarseCellSize.X, end.Y - coarseEnd.Y * _coarseCellSize.Y);
      var startId = startRegion.LocalFloodGrid[startLoc.X, startLoc.Y];
      var endId = endRegion.LocalFloodGrid[endLoc.X, endLoc.Y];
      if (!startRegion.Nodes.TryGetValue(startId, out var coarseStartNode) || !endRegion.Nodes.TryGetValue(endId, out var coarseEndNode))
        return null;

      //
      // Return estimate of distance
      //
      return _coarsePathfinder.FindShortestDistance(coarseStartNode, coarseEndNode, int.MaxValue);
    }

    public virtual IEnumerable<IPath<IntVector2D>> FindAllShortestPaths(IntVector2D start,
      Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
    {
      return _gridPathfinder.FindAllShortestPaths(start, returnOnly, maxIterations);
    }

    public virtual IEnumerable<NodeDistancePair<IntVector2D>> FindAllShortestDistances(IntVector2D start,
      Predicate<IntVector2D> returnOnly = null, int maxIterations = int.MaxValue)
    {
      return _gridPathfinder.FindAllShortestDistances(start, returnOnly, maxIterations);
    }

    #endregion

    #region Construction methods

    private CoarseRegion CreateCoarseRegion(int x, int y, int totalGridWidth, int totalGridHeight, bool diagonalsAllowed,
      Func<IntRect, Fast2DArray<ushort>> createFloodGrid)
    {
      // Find individual flooded areas
      var nodes = new Dictionary<ushort, CoarseNode>();

      var region = new IntRect(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X, _coarseCellSize.Y);
      region.Right = Math.Min(region.Right, totalGridWidth);
      region.Bottom = Math.Min(region.Bottom, totalGridHeight);

      var floodFill = createFloodGrid(region);
      // Now that we have a flood grid, find out which part of the original grid each area falls in
      var bounds = new Dictionary<ushort, IntRect>();
      var points = new Dictionary<ushort, HashSet<IntVector2D>>();
      for (int flY = region.Top; flY < region.Bottom; flY++)
      for (int flX = region.Left; flX < region.Right; flX++)
      {
        var id = floodFill[flX - region.X, flY - region.Y];
        if (id == 0) continue;
        var cur = new IntRect(flX, flY, 1, 1);
        var newRect = bounds.TryGetValue(id, out IntRect prevRect) ? prevRect.Union(cur) : cur;
        bounds[id] = newRect;

        // For each region, keep a list of points relative to the global grid
        if (!points.TryGetValue(id, out HashSet<IntVector2D> hsPointsRel))
        {
          hsPointsRel = new HashSet<IntVector2D>();
          points.Add(id, hsPointsRel);
        }
        hsPointsRel.Add(new IntVector2D(flX, flY));
      }

      // Choose a point from each flooded area as the navigation node
      foreach (var id in bounds.Keys)
      {
        // First, find the center of the region
        var bound = bounds[id];
        var target = bound.Center;
        var pointsRel = points[id];
        // Then find the closest point in the region to the center
        var smallestDist = IntVector2D.Zero;
        float smallestCalcDist = float.MaxValue;
        foreach (var pointRel in pointsRel)
        {
          var calcDist = DistanceBetween(pointRel, target, diagonalsAllowed);
          if (calcDist < smallestCalcDist)
          {
            smallestDist = pointRel;
            smallestCalcDist = calcDist;
          }
        }
        // Finally, use that closest point as the node representing the region
        nodes.Add(id, new CoarseNode(this, smallestDist, diagonalsAllowed));
      }

      return new CoarseRegion(floodFill, nodes);
    }

    private void ConnectNodeToNeighbors(int x, int y, int totalGridWidth, int totalGridHeight, bool diagonalsAllowed, Func<IntRect, AStarGridPathfinder> createPathfinder)
    {
      var coarsePathfindingArea = new IntRect();
      AStarGridPathfinder pathfinder;
      foreach (var node in _coarseRegions[x, y].Nodes.Values)
      {
        // Create a pathfinding grid with a 1-cell border around this chunk so we don't miss any connections between this chunk and the correspond neighboring chunks
        if (x < _coarseRegions.Width - 1)
        {
          coarsePathfindingArea.SetBounds(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y);
          coarsePathfindingArea.Right = Math.Min(coarsePathfindingArea.Right, totalGridWidth);
          coarsePathfindingArea.Bottom = Math.Min(coarsePathfindingArea.Bottom, totalGridHeight);
          var coarsePathfindingAreaOffset = new IntVector2D(node.Location.X - coarsePathfindingArea.X,
            node.Location.Y - coarsePathfindingArea.Y);

          pathfinder = createPathfinder(coarsePathfindingArea);
          foreach (var neighbor in _coarseRegions[x + 1, y].Nodes.Values)
            TryConnectNodes(coarsePathfindingArea.Location, coarsePathfindingAreaOffset, pathfinder, node, neighbor);
        }

        if (y < _coarseRegions.Height - 1)
        {
          // Create a pathfinding grid with a 1-cell border around this chunk so we don't miss any connections between this chunk and the correspond neighboring chunks
          coarsePathfindingArea.SetBounds(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X, _coarseCellSize.Y * 2);
          coarsePathfindingArea.Right = Math.Min(coarsePathfindingArea.Right, totalGridWidth);
          coarsePathfindingArea.Bottom = Math.Min(coarsePathfindingArea.Bottom, totalGridHeight);
          var coarsePathfindingAreaOffset = new IntVector2D(node.Location.X - coarsePathfindingArea.X,
            node.Location.Y - coarsePathfindingArea.Y);

          pathfinder = createPathfinder(coarsePathfindingArea);
          foreach (var neighbor in _coarseRegions[x, y + 1].Nodes.Values)
            TryConnectNodes(coarsePathfindingArea.Location, coarsePathfindingAreaOffset, pathfinder, node, neighbor);
        }

        if (diagonalsAllowed && x > 0 && y < _coarseRegions.Height - 1)
        {
          // Create a pathfinding grid with a 1-cell border around this chunk so we don't miss any connections between this chunk and the correspond neighboring chunks
          coarsePathfindingArea.SetBounds((x - 1) * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y * 2);
          coarsePathfindingArea.Right = Math.Min(coarsePathfindingArea.Right, totalGridWidth);
          coarsePathfindingArea.Bottom = Math.Min(coarsePathfindingArea.Bottom, totalGridHeight);
          var coarsePathfindingAreaOffset = new IntVector2D(node.Location.X - coarsePathfindingArea.X,
            node.Location.Y - coarsePathfindingArea.Y);

          pathfinder = createPathfinder(coarsePathfindingArea);
          foreach (var neighbor in _coarseRegions[x - 1, y + 1].Nodes.Values)
            TryConnectNodes(coarsePathfindingArea.Location, coarsePathfindingAreaOffset, pathfinder, node, neighbor);
        }

        if (diagonalsAllowed && x < _coarseRegions.Width - 1 && y < _coarseRegions.Height - 1)
        {
          // Create a pathfinding grid with a 1-cell border around this chunk so we don't miss any connections between this chunk and the correspond neighboring chunks
          coarsePathfindingArea.SetBounds(x * _coarseCellSize.X, y * _coarseCellSize.Y, _coarseCellSize.X * 2, _coarseCellSize.Y * 2);
          coarsePathfindingArea.Right = Math.Min(coarsePathfindingArea.Right, totalGridWidth);
          coarsePathfindingArea.Bottom = Math.Min(coarsePathfindingArea.Bottom, totalGridHeight);
          var coarsePathfindingAreaOffset = new IntVector2D(node.Location.X - coarsePathfindingArea.X,
            node.Location.Y - coarsePathfindingArea.Y);

          pathfinder = createPathfinder(coarsePathfindingArea);
          foreach (var neighbor in _coarseRegions[x + 1, y + 1].Nodes.Values)
            TryConnectNodes(coarsePathfindingArea.Location, coarsePathfindingAreaOffset, pathfinder, node, neighbor);
        }
      }
    }

    private static void TryConnectNodes(IntVector2D offset, IntVector2D relOurLoc, AStarGridPathfinder pathfinder, CoarseNode node, CoarseNode potentialNode)
    {
      var relTheirLoc = new IntVector2D(potentialNode.Location.X - offset.X, potentialNode.Location.Y - offset.Y);
      var localPath = pathfinder.FindShortestPath(relOurLoc, relTheirLoc, int.MaxValue);

      if (localPath != null)
      {
        node.AddNeighbor(potentialNode, localPath.TotalLength);
        potentialNode.AddNeighbor(node, localPath.TotalLength);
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

    #region Path

    /// <summary>
    /// A collection of nodes forming a path through the level at a low level of accuracy. These results can then
    /// be fed to the pathfinding algorithm itself for a precise path.
    /// </summary>
    public class Path : IPath<IntVector2D>
    {
      private readonly CoarseGridPathfinderWrapper _owner;
      private readonly IPath<CoarseNode> _coarsePath;
      private readonly IntVector2D _end;

      private CoarseNode _prevCoarseNode;
      private IPath<IntVector2D> _gridPath;
      /// <summary>
      /// The most up-to-date grid node on this path.
      /// </summary>
      IntVector2D IPath<IntVector2D>.CurrentNode => CurrentCell;
      /// <summary>
      /// The most up-to-date grid cell on this path.
      /// </summary>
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
      /// The distance from the start of the path to the current grid node. Because this class tracks nodes that it
      /// obtains from GetNextNode(), this value is based on the locations returned by GetNextNode().
      /// </summary>
      public float CurrentLength { get; private set; } = 0;
      /// <summary>
      /// Whether or not this path has reached its end.
      /// </summary>
      public bool IsFinished => _coarsePath.IsFinished && _gridPath.IsFinished;

      internal Path(CoarseGridPathfinderWrapper owner, IntVector2D start, IntVector2D end, IPath<CoarseNode> coarsePath)
      {
        _owner = owner;
        _coarsePath = coarsePath;
        _end = end;

        // Usually we'll want to proceed onwards to TWO coarse path points
        _prevCoarseNode = _coarsePath.CurrentNode;
        for (int i = 0; i < 2 && (!_coarsePath.IsFinished); i++)
        {
          _prevCoarseNode = _coarsePath.CurrentNode;
          _coarsePath.GetNextNode();
        }

        // Start our grid path from the beginning
        if (_coarsePath.IsFinished)
          _gridPath = _owner._gridPathfinder.FindShortestPath(start, end, int.MaxValue);
        else
          _gridPath = _owner._gridPathfinder.FindShortestPath(start, _coarsePath.CurrentNode.Location, int.MaxValue);
      }

      // ReSharper disable once InconsistentNaming
      IntVector2D IPath<IntVector2D>.GetNextNode()
      {
        return GetNextCell();
      }

      // ReSharper disable once InconsistentNaming
      /// <summary>
      /// Proceeds to the next node on the path.
      /// </summary>
      /// <returns>The cell that the path is now pointing at.</returns>
      public IntVector2D GetNextCell()
      {
        if (IsFinished)
          throw new InvalidOperationException("The path has been finished; there is no next cell to retrieve.");

        float origLength = _gridPath.CurrentLength;
        _gridPath.GetNextNode();
        float newLength = _gridPath.CurrentLength;
        CurrentLength += newLength - origLength;

        // Check if we've entered the next coarse node
        var curCoarse = _owner.CellToCoarseNode(_gridPath.CurrentNode);
        var prevCoarse = _owner.CellToCoarseNode(_prevCoarseNode.Location);
        bool changed = false;
        while ((!_coarsePath.IsFinished) && (curCoarse == prevCoarse || curCoarse == _owner.CellToCoarseNode(_coarsePath.CurrentNode.Location) || _gridPath.IsFinished))
        {
          _prevCoarseNode = _coarsePath.CurrentNode;
          prevCoarse = _owner.CellToCoarseNode(_prevCoarseNode.Location);
          _coarsePath.GetNextNode();
          changed = true;
        }

        // If we have, then change our target grid node
        if (changed)
        {
          if (_coarsePath.IsFinished)
            _gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _end, int.MaxValue);
          else
            _gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _coarsePath.CurrentNode.Location, int.MaxValue);
        }
        return CurrentCell;
      }
    }

    /// <summary>
    /// An exception thrown to indicate that the coarse grid and the normal grid have different connectivity.
    /// </summary>
    public class InconsistentGridException : InvalidOperationException
    {
      public InconsistentGridException() { }
      public InconsistentGridException(string message) : base(message) { }
    }

    #endregion

    #region Coarse region

    private class CoarseRegion
    {
      public readonly Fast2DArray<ushort> LocalFloodGrid;
      public readonly Dictionary<ushort, CoarseNode> Nodes;

      public CoarseRegion(Fast2DArray<ushort> localFloodGrid, Dictionary<ushort, CoarseNode> nodes)
      {
        LocalFloodGrid = localFloodGrid;
        Nodes = nodes;
      }
    }

    /// <summary>
    /// A node found using the CoarseGridPathfinderWrapper to pathfind.
    /// </summary>
    public class CoarseNode : ISelfProvidingNode<CoarseNode>
    {
      private readonly CoarseGridPathfinderWrapper _cgpw;
      private readonly bool _diagonalsAllowed;

      internal IntVector2D Location { get; private set; }

      private readonly Dictionary<CoarseNode, float> _neighbors = new Dictionary<CoarseNode, float>();

      internal CoarseNode(CoarseGridPathfinderWrapper cgwp, IntVector2D location, bool diagonalsAllowed)
      {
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
    #endregion
  }
}
