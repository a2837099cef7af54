namespace Halfling.Gui
{
	using Components.Children;

	// State of MenuBar, whose members are in MenuBar.cs.
	public partial class MenuBar
	{
		#region Fields

		private static MenuBar p_default;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the categories of the bar, laid out inside its nine-slice.
		/// </summary>
		public WidgetLayoutChildren<Widget> Children { get; private set; }

		#endregion
	}
}
