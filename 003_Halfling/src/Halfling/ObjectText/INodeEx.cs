/*
 * Assembly-internal INode extension that lets this library assign a node's OTParentNode through
 * SetParent.
 */
namespace Halfling.ObjectText
{
	interface INodeEx : INode
	{
		void SetParent(OTParentNode parent);
	}
}
