namespace Halfling.Gui
{
	public partial class TabBox
	{
		private static TabBox p_default;
		private static ListItem p_defaultTabButton;
		private static ScrollBox p_defaultPageBox;
	}

	public partial class TabBox<TPage>
	{
		/// <summary>The list of tab buttons, docked at the top of the box.</summary>
		public ListBox TabsListBox { get; private set; }
	}
}
