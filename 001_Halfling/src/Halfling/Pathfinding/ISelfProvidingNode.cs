/*
 * Node that supplies its own neighbours and distances; the self-referencing constraint keeps
 * neighbours of the same node type.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
	public interface ISelfProvidingNode<TNode>
		where TNode : ISelfProvidingNode<TNode>
	{
		IEnumerable<TNode> GetAdjacentNodes();

		Single GetDistanceTo(TNode node);
		Single EstimateDistanceTo(TNode node);
	}
}
