namespace Halfling.Pathfinding;

using System.Collections.Generic;

/// <summary>
/// An implementation of the <see cref="INodeProvider{TNode}"/> interface that calls the methods defined by the
/// <see cref="ISelfProvidingNode{TNode}"/> interface.
/// </summary>
/// <typeparam name="TNode">
/// The type of node. This type must implement <see cref="ISelfProvidingNode{TNode}"/>.
/// </typeparam>
public class SelfProvidingNodeProvider<TNode> : INodeProvider<TNode>
    where TNode : ISelfProvidingNode<TNode>
{
    #region Static Fields

    /// <summary>
    /// The static instance of this provider.
    /// </summary>
    public static readonly SelfProvidingNodeProvider<TNode> Instance = new SelfProvidingNodeProvider<TNode>();

    #endregion Static Fields


    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="SelfProvidingNodeProvider{TNode}"/> class.
    /// </summary>
    private SelfProvidingNodeProvider()
    {
    }

    #endregion Construction
    #region Methods

    /// <summary>
    /// Gets the nodes that are adjacent to the given one.
    /// </summary>
    /// <param name="node">The node in the path.</param>
    /// <returns>An array of valid 'adjacent' nodes to the given one.</returns>
    /// <remarks>
    /// The method calls <see cref="ISelfProvidingNode{TNode}.GetAdjacentNodes"/> on the specified node.
    /// </remarks>
    public IEnumerable<TNode> GetAdjacentNodes(TNode node)
    {
        return node.GetAdjacentNodes();
    }


    /// <summary>
    /// Gets the exact distance between two nodes.
    /// </summary>
    /// <param name="node1">The first node in the path.</param>
    /// <param name="node2">A node adjacent to the first node.</param>
    /// <returns>The distance from <paramref name="node1"/> to <paramref name="node2" />.</returns>
    /// <remarks>
    /// The method calls <see cref="ISelfProvidingNode{TNode}.GetDistanceTo"/> on the first specified node.
    /// </remarks>
    public float GetDistanceBetween(TNode node1, TNode node2)
    {
        return node1.GetDistanceTo(node2);
    }


    /// <summary>
    /// Estimates the approximate distance between two nodes.
    /// </summary>
    /// <param name="node1">The first node to measure.</param>
    /// <param name="node2">The second node to measure.</param>
    /// <returns>The approximate distance between <paramref name="node1"/> and <paramref name="node2" />.</returns>
    /// <remarks>
    /// The method calls <see cref="ISelfProvidingNode{TNode}.EstimateDistanceTo"/> on the first specified node.
    /// </remarks>
    public float EstimateDistanceBetween(TNode node1, TNode node2)
    {
        return node1.EstimateDistanceTo(node2);
    }

    #endregion Methods
}
