namespace Halfling.Pathfinding;

using Halfling.Geometry;
using Halfling.Performance;
using System;
using System.Collections.Generic;

/// <summary>
/// Provides tools for constructing and pre-processing grids that facilitate optimized path-finding.
/// </summary>
public static class GridTools
{
    #region Methods

    /// <summary>
    /// Calculates the distance between two grid points.
    /// </summary>
    /// <param name="p1">The point to measure.</param>
    /// <param name="p2">The other point to measure.</param>
    /// <param name="diagonalsAllowed">If true, a diagonal move is permitted.</param>
    /// <param name="straightCost">The cost of moving one space in a straight line.</param>
    /// <param name="diagonalCost">The cost of moving one space diagonally.</param>
    /// <remarks>
    /// If diagonals are allowed, the distance is measured using Chebyshev distance; otherwise Manhattan
    /// distance is used. The specified costs can be adjusted to vary the heuristic taking into account
    /// other factors such as terrain.
    /// </remarks>
    /// <returns>
    /// A <see cref="float"/> representing the distance between <paramref name="p1"/> and
    /// <paramref name="p2"/>.
    /// </returns>
    public static float CalcGridDistanceBetween(IntVector2D p1, IntVector2D p2, bool diagonalsAllowed,
        float straightCost = 1.0f, float diagonalCost = 1.4142135f)
    {
        return CalcGridDistanceBetween(p1, new IntRect(p2, IntVector2D.One), diagonalsAllowed, straightCost,
            diagonalCost);
    }


    /// <summary>
    /// Calculates the distance between a specified point and some rectangle.
    /// </summary>
    /// <param name="p1">The point to measure.</param>
    /// <param name="r">The rectangle to measure.</param>
    /// <param name="diagonalsAllowed">If true, a diagonal move is permitted.</param>
    /// <param name="straightCost">The cost of moving one space in a straight line.</param>
    /// <param name="diagonalCost">The cost of moving one space diagonally.</param>
    /// <remarks>
    /// If diagonals are allowed, the distance is measured using Chebyshev distance; otherwise Manhattan
    /// distance is used. The specified costs can be adjusted to vary the heuristic taking into account
    /// other factors such as terrain.
    /// </remarks>
    /// <returns>
    /// A <see cref="float"/> representing the distance between <paramref name="p1"/> and the nearest point
    /// within <paramref name="r"/>.
    /// </returns>
    public static float CalcGridDistanceBetween(IntVector2D p1, IntRect r, bool diagonalsAllowed,
        float straightCost = 1.0f, float diagonalCost = 1.4142135f)
    {
        int horzDist = Math.Max(Math.Max(r.Left - p1.X, p1.X - r.Right + 1), 0),
            vertDist = Math.Max(Math.Max(r.Top - p1.Y, p1.Y - r.Bottom + 1), 0);
        int manhattanDist = horzDist + vertDist;
        if (diagonalsAllowed)
        {
            int diagSteps = Math.Min(horzDist, vertDist),
                straightSteps = manhattanDist - 2 * diagSteps;
            return straightSteps * straightCost + diagSteps * diagonalCost;
        }
        else
        {
            return manhattanDist * straightCost;
        }
    }


    /// <summary>
    /// Creates an internal representation of the adjacency relations between passable cells in a grid.
    /// </summary>
    /// <param name="passability">A grid indicating if cells are passable.</param>
    /// <param name="diagonalsAllowed">If true, grid cells may neighbour themselves diagonally.</param>
    /// <returns>An adjacency grid.</returns>
    /// <remarks>
    /// Performing the process of calculating the adjacency of each passable cell is moderately time consuming.
    /// If, therefore, repeated searches are to be performed it is preferable to perform this calculation once,
    /// storing the result and reusing it many times for each search.
    /// </remarks>
    public static Fast2DArray<AdjacencyFlags> CreateAdjacencyGrid(Fast2DArray<bool> passability,
        bool diagonalsAllowed)
    {
        if (passability == null) throw new ArgumentNullException("passability");
        IntRect rect = new IntRect(0, 0, passability.Width, passability.Height);
        return CreateAdjacencyGrid(passability, diagonalsAllowed, rect);
    }


    /// <summary>
    /// Creates an internal representation of the adjacency relations between passable cells in a grid.
    /// </summary>
    /// <param name="passability">A grid indicating if cells are passable.</param>
    /// <param name="diagonalsAllowed">If true, grid cells may neighbour themselves diagonally.</param>
    /// <param name="rect">
    /// An additional rectangle describing the area to build the adjacency relations on.
    /// </param>
    /// <returns>An adjacency grid.</returns>
    /// <remarks>
    /// Specifying a sub-rectangle to calculate the adjacency grid for allows for the adjacency for a large number
    /// of paths to be worked out efficiently.
    /// </remarks>
    public static Fast2DArray<AdjacencyFlags> CreateAdjacencyGrid(Fast2DArray<bool> passability,
        bool diagonalsAllowed, IntRect rect)
    {
        if (passability == null) throw new ArgumentNullException("passability");
        if (
            rect.Left < 0
         || rect.Top < 0
         || rect.Right > passability.Width
         || rect.Bottom > passability.Height)
        {
            throw new ArgumentException("Specified sub-region rectangle is " +
                "out of bounds of the specified passability grid.", "rect");
        }

        var ret = new Fast2DArray<AdjacencyFlags>(rect.Width, rect.Height);

        for (int y = rect.Top; y < rect.Bottom; y++)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                if (IsValidNode(passability, new IntVector2D(x, y), rect))
                {
                    AdjacencyFlags val =
                        (IsValidNode(passability, new IntVector2D(x, y - 1), rect) ? AdjacencyFlags.Top : 0)
                      | (IsValidNode(passability, new IntVector2D(x - 1, y), rect) ? AdjacencyFlags.Left : 0)
                      | (IsValidNode(passability, new IntVector2D(x + 1, y), rect) ? AdjacencyFlags.Right : 0)
                      | (IsValidNode(passability, new IntVector2D(x, y + 1), rect) ? AdjacencyFlags.Bottom : 0);
                    if (diagonalsAllowed)
                    {
                        val |=
                            (IsValidNode(passability, new IntVector2D(x - 1, y - 1), rect) ? AdjacencyFlags.TopLeft : 0)
                          | (IsValidNode(passability, new IntVector2D(x + 1, y - 1), rect) ? AdjacencyFlags.TopRight : 0)
                          | (IsValidNode(passability, new IntVector2D(x - 1, y + 1), rect) ? AdjacencyFlags.BottomLeft : 0)
                          | (IsValidNode(passability, new IntVector2D(x + 1, y + 1), rect) ? AdjacencyFlags.BottomRight
                                : 0);
                    }
                    ret[x - rect.X, y - rect.Y] = val;
                }
            }
        }

        return ret;
    }


    /// <summary>
    /// Creates a grid representing partitions of frequently connected regions within some adjacency grid.
    /// </summary>
    /// <param name="adjacency">The adjacency relations grid.</param>
    /// <param name="diagonalsAllowed">If true, diagonals are allowed.</param>
    /// <returns>A grid partitioning regions of connected nodes.</returns>
    public static Fast2DArray<ushort> CreateFloodGrid(Fast2DArray<AdjacencyFlags> adjacency,
        bool diagonalsAllowed)
    {
        if (adjacency == null) throw new ArgumentNullException("adjacency");
        var rect = new IntRect(0, 0, adjacency.Width, adjacency.Height);
        return CreateFloodGrid(adjacency, diagonalsAllowed, rect);
    }


    /// <summary>
    /// Creates a grid representing partitions of frequently connected regions within some adjacency grid.
    /// </summary>
    /// <param name="adjacency">The adjacency relations grid.</param>
    /// <param name="diagonalsAllowed">If true, diagonals are allowed.</param>
    /// <param name="rect">A sub-region of the specified grid to build a flood grid within.</param>
    /// <returns>A grid partitioning regions of connected nodes.</returns>
    public static Fast2DArray<ushort> CreateFloodGrid(Fast2DArray<AdjacencyFlags> adjacency,
        bool diagonalsAllowed, IntRect rect)
    {
        if (adjacency == null) throw new ArgumentNullException("adjacency");
        if (
            rect.Left < 0
         || rect.Top < 0
         || rect.Right > adjacency.Width
         || rect.Bottom > adjacency.Height)
        {
            throw new ArgumentException("Specified sub-region rectangle is " +
                "out of bounds of the specified adjacency grid.", "rect");
        }

        var ret = new Fast2DArray<ushort>(rect.Width, rect.Height);
        ushort currRegion = 1;
        var stack = new Queue<IntVector2D>();

        for (int y = rect.Top; y < rect.Bottom; y++)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                stack.Enqueue(new IntVector2D(x, y));
                while (stack.Count > 0)
                {
                    IntVector2D n = stack.Dequeue();
                    AdjacencyFlags adjacent = adjacency[n.X, n.Y];
                    if (
                        rect.Contains(n)
                     && ret[n.X - rect.Left, n.Y - rect.Top] == 0
                     && (byte)adjacent != 0)
                    {
                        ret[n.X - rect.Left, n.Y - rect.Top] = currRegion;
                        if ((adjacent & AdjacencyFlags.Top) != 0)
                            stack.Enqueue(new IntVector2D(n.X, n.Y - 1));
                        if ((adjacent & AdjacencyFlags.Left) != 0)
                            stack.Enqueue(new IntVector2D(n.X - 1, n.Y));
                        if ((adjacent & AdjacencyFlags.Right) != 0)
                            stack.Enqueue(new IntVector2D(n.X + 1, n.Y));
                        if ((adjacent & AdjacencyFlags.Bottom) != 0)
                            stack.Enqueue(new IntVector2D(n.X, n.Y + 1));
                        if (diagonalsAllowed)
                        {
                            if ((adjacent & AdjacencyFlags.TopLeft) != 0)
                                stack.Enqueue(new IntVector2D(n.X - 1, n.Y - 1));
                            if ((adjacent & AdjacencyFlags.TopRight) != 0)
                                stack.Enqueue(new IntVector2D(n.X + 1, n.Y - 1));
                            if ((adjacent & AdjacencyFlags.BottomLeft) != 0)
                                stack.Enqueue(new IntVector2D(n.X - 1, n.Y + 1));
                            if ((adjacent & AdjacencyFlags.BottomRight) != 0)
                                stack.Enqueue(new IntVector2D(n.X + 1, n.Y + 1));
                        }
                    }
                }
                if (ret[x - rect.Left, y - rect.Top] == currRegion)
                    currRegion++;
            }
        }

        return ret;
    }


    /// <summary>
    /// Creates a grid representing partitions of frequently connected regions within some adjacency grid
    /// described by a cost grid.
    /// </summary>
    /// <param name="costs">A 3D array of the cost to move through a given node depending on the direction.</param>
    /// <returns>A grid partitioning regions of connected nodes.</returns>
    public static Fast2DArray<ushort> CreateFloodGrid(Fast3DArray<float> costs)
    {
        if (costs == null) throw new ArgumentNullException("costs");
        var rect = new IntRect(0, 0, costs.Height, costs.Depth);
        return CreateFloodGrid(costs, rect);
    }


    /// <summary>
    /// Creates a grid representing partitions of frequently connected regions within some adjacency grid
    /// described by a cost grid.
    /// </summary>
    /// <param name="costs">A 3D array of the cost to move through a given node depending on the direction.</param>
    /// <param name="rect">A sub-region of the specified grid to build a flood grid within.</param>
    /// <remarks>
    /// The cost grid contains 4 elements in its first dimension if diagonals are deactivated, and 8 otherwise.
    /// The specified rectangle region is mapped to the first node (0, 0), and the rectangle truncated to neglect
    /// costs outside of the specified grid.
    /// </remarks>
    /// <returns>A grid partitioning regions of connected nodes.</returns>
    public static Fast2DArray<ushort> CreateFloodGrid(Fast3DArray<float> costs, IntRect rect)
    {
        if (costs == null) throw new ArgumentNullException("costs");
        int firstLength = costs.Width;
        if (firstLength != 4 && firstLength != 8)
        {
            throw new ArgumentException(
                "The first dimension of the specified costs array must have " +
                "a length of either 4 or 8 depending on whether diagonals " +
                "are allowed.", "costs");
        }
        if (
           rect.Left < 0
        || rect.Top < 0
        || rect.Right > costs.Height
        || rect.Bottom > costs.Depth)
        {
            throw new ArgumentException(
                "Specified sub-region rectangle is out of bounds " +
                "of the specified adjacency grid.", "rect");
        }

        var ret = new Fast2DArray<ushort>(rect.Width, rect.Height);
        ushort currRegion = 1;
        var stack = new Queue<IntVector2D>();

        for (int y = rect.Top; y < rect.Bottom; y++)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                stack.Enqueue(new IntVector2D(x, y));
                while (stack.Count > 0)
                {
                    IntVector2D n = stack.Dequeue();
                    if (
                        rect.Contains(n)
                     && ret[n.X - rect.Left, n.Y - rect.Top] == 0
                     && IsAnyCostSet(costs, n.X, n.Y, firstLength))
                    {
                        ret[n.X - rect.Left, n.Y - rect.Top] = currRegion;
                        if (costs[0, n.X, n.Y] != Single.PositiveInfinity)
                            stack.Enqueue(new IntVector2D(n.X, n.Y - 1));
                        if (costs[1, n.X, n.Y] != Single.PositiveInfinity)
                            stack.Enqueue(new IntVector2D(n.X - 1, n.Y));
                        if (costs[2, n.X, n.Y] != Single.PositiveInfinity)
                            stack.Enqueue(new IntVector2D(n.X + 1, n.Y));
                        if (costs[3, n.X, n.Y] != Single.PositiveInfinity)
                            stack.Enqueue(new IntVector2D(n.X, n.Y + 1));
                        if (firstLength == 8)
                        {
                            if (costs[4, n.X, n.Y] != Single.PositiveInfinity)
                                stack.Enqueue(new IntVector2D(n.X - 1, n.Y - 1));
                            if (costs[5, n.X, n.Y] != Single.PositiveInfinity)
                                stack.Enqueue(new IntVector2D(n.X + 1, n.Y - 1));
                            if (costs[6, n.X, n.Y] != Single.PositiveInfinity)
                                stack.Enqueue(new IntVector2D(n.X - 1, n.Y + 1));
                            if (costs[7, n.X, n.Y] != Single.PositiveInfinity)
                                stack.Enqueue(new IntVector2D(n.X + 1, n.Y + 1));
                        }
                    }
                }
                if (ret[x - rect.Left, y - rect.Top] == currRegion)
                    currRegion++;
            }
        }

        return ret;
    }


    /// <summary>
    /// Copies a sub-rectangle of an adjacency grid.
    /// </summary>
    /// <param name="adjacency">The adjacency grid.</param>
    /// <param name="rect">The rectangle area to copy.</param>
    /// <remarks>Any edges that extend outside of the copied rectangle are truncated.</remarks>
    /// <returns>The truncated adjacency grid.</returns>
    public static Fast2DArray<AdjacencyFlags> CopyAdjacency(Fast2DArray<AdjacencyFlags> adjacency, IntRect rect)
    {
        if (adjacency == null) throw new ArgumentNullException("adjacency");
        if (
            rect.Left < 0
         || rect.Top < 0
         || rect.Right > adjacency.Width
         || rect.Bottom > adjacency.Height)
        {
            throw new ArgumentException("Specified sub-region rectangle is " +
                "out of bounds of the specified adjacency grid.", "rect");
        }

        var ret = new Fast2DArray<AdjacencyFlags>(rect.Width, rect.Height);

        for (int x = rect.Left; x < rect.Right; x++)
        {
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                AdjacencyFlags val = adjacency[x, y];
                if (x == rect.Left)
                {
                    val &= AdjacencyFlags.Top | AdjacencyFlags.TopRight | AdjacencyFlags.Right | AdjacencyFlags.Bottom
                      | AdjacencyFlags.BottomRight;
                }
                if (x == rect.Right - 1)
                {
                    val &= AdjacencyFlags.TopLeft | AdjacencyFlags.Top | AdjacencyFlags.Left | AdjacencyFlags.BottomLeft
                      | AdjacencyFlags.Bottom;
                }
                if (y == rect.Top)
                {
                    val &= AdjacencyFlags.Left | AdjacencyFlags.Right | AdjacencyFlags.BottomLeft |
                        AdjacencyFlags.Bottom | AdjacencyFlags.BottomRight;
                }
                if (y == rect.Bottom - 1)
                {
                    val &= AdjacencyFlags.TopLeft | AdjacencyFlags.Top | AdjacencyFlags.TopRight | AdjacencyFlags.Left
                      | AdjacencyFlags.Right;
                }

                ret[x - rect.Left, y - rect.Top] = val;
            }
        }

        return ret;
    }


    /// <summary>
    /// Copies a sub-rectangle of a costs grid.
    /// </summary>
    /// <param name="costs">The costs grid.</param>
    /// <param name="rect">The rectangle area to copy.</param>
    /// <remarks>Any edges that extend outside of the copied rectangle are truncated.</remarks>
    /// <returns>The truncated costs grid.</returns>
    public static Fast3DArray<float> CopyCosts(Fast3DArray<float> costs, IntRect rect)
    {
        if (costs == null) throw new ArgumentNullException("costs");
        int firstLength = costs.Width;
        if (firstLength != 4 && firstLength != 8)
        {
            throw new ArgumentException(
                "The first dimension of the specified costs array must have " +
                "a length of either 4 or 8 depending on whether diagonals " +
                "are allowed.", "costs");
        }
        if (
           rect.Left < 0
        || rect.Top < 0
        || rect.Right > costs.Height
        || rect.Bottom > costs.Depth)
        {
            throw new ArgumentException(
                "Specified sub-region rectangle is out of bounds " +
                "of the specified costs grid.", "rect");
        }

        var ret = new Fast3DArray<float>(firstLength, rect.Width, rect.Height);
        var tmp = new float[firstLength];

        for (int y = rect.Top; y < rect.Bottom; y++)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                for (int i = 0; i < firstLength; i++)
                    tmp[i] = costs[i, x, y];
                if (x == rect.Left)
                {
                    tmp[1] = Single.PositiveInfinity;
                    if (firstLength == 8)
                    {
                        tmp[4] = tmp[6] = Single.PositiveInfinity;
                    }
                }
                if (x == rect.Right - 1)
                {
                    tmp[2] = Single.PositiveInfinity;
                    if (firstLength == 8)
                    {
                        tmp[5] = tmp[7] = Single.PositiveInfinity;
                    }
                }
                if (y == rect.Top)
                {
                    tmp[0] = Single.PositiveInfinity;
                    if (firstLength == 8)
                    {
                        tmp[4] = tmp[5] = Single.PositiveInfinity;
                    }
                }
                if (y == rect.Bottom - 1)
                {
                    tmp[3] = Single.PositiveInfinity;
                    if (firstLength == 8)
                    {
                        tmp[6] = tmp[7] = Single.PositiveInfinity;
                    }
                }
                for (int i = 0; i < firstLength; i++)
                    ret[i, x - rect.Left, y - rect.Top] = tmp[i];
            }
        }

        return ret;
    }


    /// <summary>
    /// Initializes all costs to the specified value, by default positive infinity.
    /// </summary>
    /// <param name="costs">The grid of costs to initialize.</param>
    /// <param name="costValue">The cost value to set all nodes to.</param>
    public static void InitializeCosts(Fast3DArray<float> costs, float costValue = Single.PositiveInfinity)
    {
        if (costs == null) throw new ArgumentNullException("costs");

        for (int i = 0; i < costs.InternalArray.Length; i++)
            costs.InternalArray[i] = costValue;
    }


    /// <summary>
    /// Determines if a grid reference is within a rectangle and indicates that it can be traversed.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <param name="node">The node.</param>
    /// <param name="rect">The rectangle.</param>
    /// <returns>
    /// True if the node is within the rectangle and can be traversed.
    /// </returns>
    private static bool IsValidNode(Fast2DArray<bool> grid, IntVector2D node, IntRect rect)
    {
        if (node.X < rect.Left || node.X >= rect.Right || node.Y < rect.Top || node.Y >= rect.Bottom)
            return false;
        else
            return grid[node.X, node.Y];
    }


    /// <summary>
    /// Determines whether any costs in the specified row are not infinite.
    /// </summary>
    /// <param name="costs">The grid of costs.</param>
    /// <param name="x">The x-coordinate of the node to determine costs for.</param>
    /// <param name="y">The y-coordinate of the node to determine costs for.</param>
    /// <param name="firstLength">The first dimension's length.</param>
    /// <returns>True if any costs are set that aren't infinite.</returns>
    private static bool IsAnyCostSet(Fast3DArray<float> costs, int x, int y, int firstLength)
    {
        for (int i = 0; i < firstLength; i++)
            if (costs[i, x, y] != Single.PositiveInfinity)
                return true;
        return false;
    }

    #endregion Methods
}
