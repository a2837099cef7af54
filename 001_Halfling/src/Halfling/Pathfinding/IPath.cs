/*
 * A path that is stepped through node by node, exposing its current node and length.
 */
namespace Halfling.Pathfinding
{
	public interface IPath<out TNode>
	{
		TNode CurrentNode { get; }
		float CurrentLength { get; }
		bool IsFinished { get; }

		TNode GetNextNode();
	}
}
