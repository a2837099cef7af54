using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;

namespace Halfling.Gui
{
	// Component properties of the widget whose members are in HalflingCore/Gui/Widgets/DynamicWidget.cs.
	public partial class DynamicWidget
	{
		private static DynamicWidget p_default;

		/// <summary>Background shown in the normal input state.</summary>
		public WidgetNineSlice StateNormalNineSlice { get; private set; }

		/// <summary>Background shown while the mouse is over the widget.</summary>
		public WidgetNineSlice StateHighlightedNineSlice { get; private set; }

		/// <summary>Background shown while the widget is pressed.</summary>
		public WidgetNineSlice StatePressedNineSlice { get; private set; }

		/// <summary>Background shown while the widget is disabled.</summary>
		public WidgetNineSlice StateDisabledNineSlice { get; private set; }

		/// <summary>Tracks the input state that switches the backgrounds.</summary>
		public WidgetInputStateController InputStateController { get; private set; }

		/// <summary>Plays sounds on input state changes.</summary>
		public WidgetInputStateAudio InputStateAudio { get; private set; }
	}
}
