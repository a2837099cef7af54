using Halfling.Gui.Components.Text;

namespace Halfling.Gui
{
	public partial class TreeItem
	{
		private static TreeItem p_default;
	}

	// State of TreeItem<TChild>, whose members are in TreeItem_1.cs (which implements ISelectableWidget and ITextProvider
	// explicitly, but whose declaration doesn't list them).
	public partial class TreeItem<TChild> : ISelectableWidget, ITextProvider
	{
		/// <summary>The box at the top that holds the show toggle and the item.</summary>
		public LayoutBox ItemBox { get; private set; }
		/// <summary>The toggle that shows or hides the children.</summary>
		public ToggleButton ShowToggle { get; private set; }
		/// <summary>The selectable item that shows the text.</summary>
		public ListItem Item { get; private set; }
		/// <summary>When false, the show toggle takes input only while the item has children.</summary>
		public bool ManualShowToggle { get; set; }
	}
}
