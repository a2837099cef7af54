using Halfling.Gui.Components.Text;

namespace Halfling.Gui
{
	// TreeItem implements ISelectableWidget and ITextProvider explicitly in RsxLoader/TreeItem_1.cs but its declaration doesn't list them.
	public partial class TreeItem<TChild> : ISelectableWidget, ITextProvider
	{
	}
}
