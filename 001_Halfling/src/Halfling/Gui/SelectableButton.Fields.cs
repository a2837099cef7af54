using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Selection;

namespace Halfling.Gui
{
	public partial class SelectableButton
	{
		private static SelectableButton p_default;

		/// <summary>Selects or deselects the button when it is clicked.</summary>
		public WidgetTriggeredSelectionController SelectionController { get; private set; }
		/// <summary>Sounds played when the button is selected or deselected.</summary>
		public WidgetSelectionStateAudio SelectionStateAudio { get; private set; }
	}
}
