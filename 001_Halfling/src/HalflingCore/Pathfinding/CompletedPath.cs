using System;
using System.Collections.ObjectModel;

namespace Halfling.Pathfinding
{
  /// <summary>
  /// An already-calculated path.
  /// </summary>
  public class CompletedPath<TNode> : IPath<TNode>
  {
    private readonly INodeProvider<TNode> _nodeProvider;

    /// <summary>
    /// The total length of the entire path.
    /// </summary>
    public float TotalLength { get; private set; }

    /// <summary>
    /// A collection of nodes from the start of the path to its end.
    /// </summary>
    public ReadOnlyCollection<TNode> Path { get; private set; }

    TNode IPath<TNode>.CurrentNode => Path[_cur];

    private int _cur = 0;
    private float _curLength = 0;
    float IPath<TNode>.CurrentLength => _curLength;

    bool IPath<TNode>.IsFinished => _cur == Path.Count - 1;

    /// <summary>
    /// Creates a path from a completed collection of nodes.
    /// </summary>
    /// <param name="path">An already-calculated collection of nodes from the start of the path to its end.</param>
    public CompletedPath(INodeProvider<TNode> nodeProvider, float totalLength, ReadOnlyCollection<TNode> path)
    {
      _nodeProvider = nodeProvider;
      TotalLength = totalLength;
      Path = path;
    }

    TNode IPath<TNode>.GetNextNode()
    {
      if (((IPath<TNode>)this).IsFinished)
        throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");

      _curLength += _nodeProvider.GetDistanceBetween(Path[_cur], Path[_cur + 1]);

      _cur++;
      return Path[_cur];
    }
  }
}
