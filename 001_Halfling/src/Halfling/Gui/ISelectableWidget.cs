using Halfling.Gui.Components.Selection;

namespace Halfling.Gui
{
	/// <summary>
	/// A widget that can be selected through the selection manager of the list it is in.
	/// </summary>
	public interface ISelectableWidget
	{
		/// <summary>The selection manager this widget is selected through (set by the list that holds it).</summary>
		ISelectionManager SelectionManager { set; }
	}
}
