/*
 * Supplies graph data for pathfinding: the nodes adjacent to a node, the distance between two
 * nodes, and an estimate of that distance.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
	public interface INodeProvider<TNode>
	{
		IEnumerable<TNode> GetAdjacentNodes(TNode node);

		Single GetDistanceBetween(TNode node1, TNode node2);
		Single EstimateDistanceBetween(TNode node1, TNode node2);
	}
}
