namespace Halfling.Gui
{
	// TreeItem implements ISelectableWidget explicitly in RsxLoader/TreeItem_1.cs but its declaration doesn't list it.
	public partial class TreeItem<TChild> : ISelectableWidget
	{
	}
}
