namespace Halfling.ObjectText
{
	interface INodeEx : INode
	{
		void SetParent(Parent parent);
	}
}
