namespace Halfling.Gui.Components.Hierarchy
{
	/// <summary>
	/// A parent that can move one of its children in front of the others.
	/// </summary>
	public interface IChildRaiseable
	{
		void RaiseToFront(IChildWidget child);
	}
}
