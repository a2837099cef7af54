namespace Halfling.Gui
{
	// Widgets that implement ISelectableWidget (explicitly, in their own files) but whose declarations don't list it.

	public partial class SelectableButton : ISelectableWidget
	{
	}
}
