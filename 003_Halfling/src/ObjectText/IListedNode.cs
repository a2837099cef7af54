namespace Halfling.ObjectText
{
	public interface IListedNode : INode
	{
		List Parent { get; }
	}
}
