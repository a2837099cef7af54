using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
	// State of the controller whose members are in Halfling/Halfling/Gui/Components/Selection/WidgetSelectionController.cs.
	public partial class WidgetSelectionController : ISelectionStateProvider
	{
		private bool p_isSelected;
		private ISelectionManager p_selectionManager;

		/// <summary>If true, the widget is deselected when it becomes inactive.</summary>
		[Serialize(Optional = true)]
		public bool DeselectWhenDeactivated { get; set; }
	}
}
