namespace Halfling.Gui
{
	using Components.Graphics;

	// State of ListItem, whose members are in ListItem.cs.
	public partial class ListItem
	{
		#region Fields

		private static ListItem p_default;

		#endregion

		#region Properties

		/// <summary>Gets the nine-slice drawn while the item is selected (in place of the normal, highlighted and pressed ones).</summary>
		public WidgetNineSlice SelectedNineSlice { get; private set; }

		#endregion
	}
}
