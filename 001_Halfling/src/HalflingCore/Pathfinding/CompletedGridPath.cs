using System;
using System.Collections.ObjectModel;
using Halfling.Geometry;

namespace Halfling.Pathfinding
{
  /// <summary>
  /// An already-calculated path.
  /// </summary>
  public class CompletedGridPath : IPath<IntVector2D>
  {
    /// <summary>
    /// The total length of the entire path.
    /// </summary>
    public float TotalLength { get; private set; }

    /// <summary>
    /// A collection of nodes from the start of the path to its end.
    /// </summary>
    public ReadOnlyCollection<IntVector2D> Path { get; private set; }

    IntVector2D IPath<IntVector2D>.CurrentNode => Path[_cur];

    private int _cur = 0;
    private float _curLength = 0;
    float IPath<IntVector2D>.CurrentLength => _curLength;

    bool IPath<IntVector2D>.IsFinished => _cur == Path.Count - 1;

    /// <summary>
    /// Creates a path from a completed collection of nodes.
    /// </summary>
    /// <param name="path">An already-calculated collection of nodes from the start of the path to its end.</param>
    public CompletedGridPath(float totalLength, ReadOnlyCollection<IntVector2D> path)
    {
      TotalLength = totalLength;
      Path = path;
    }

    IntVector2D IPath<IntVector2D>.GetNextNode()
    {
      if (((IPath<IntVector2D>)this).IsFinished)
        throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");

      _curLength += DistanceBetween(Path[_cur], Path[_cur + 1]);

      _cur++;
      return Path[_cur];
    }

    private static float DistanceBetween(IntVector2D p1, IntVector2D p2)
    {
      int a = Math.Abs(p1.X - p2.X), b = Math.Abs(p1.Y - p2.Y);
      return (float) Math.Sqrt(a*a + b*b);
    }
  }
}
