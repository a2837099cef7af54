/*
 * Extends INode with a read-only Parent property typed as OTListNode.
 */
namespace Halfling.ObjectText
{
	public interface IListedNode : INode
	{
		OTListNode Parent { get; }
	}
}
