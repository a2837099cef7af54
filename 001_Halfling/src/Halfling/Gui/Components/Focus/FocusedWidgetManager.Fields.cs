namespace Halfling.Gui.Components.Focus
{
	// State of the manager whose members are in HalflingCore/Gui/Components/Focus/FocusedWidgetManager.cs.
	public partial class FocusedWidgetManager
	{
		private Widget p_focusedWidget;
	}
}
