using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	// Defaults and component properties of the toggle button whose members are in Gui/ToggleButton.cs.
	public partial class ToggleButton
	{
		private static ToggleButton p_defaultCheck;
		private static ToggleButton p_defaultRadio;

		/// <summary>Places the check box / radio mark inside the button and the text in the rest.</summary>
		public InnerRectProvider ToggleRectController { get; private set; }

		public WidgetNineSlice SelectedNineSlice { get; private set; }
		public WidgetNineSlice DeselectedNineSlice { get; private set; }
		public WidgetNineSlice SelectedDisabledNineSlice { get; private set; }
		public WidgetNineSlice DeselectedDisabledNineSlice { get; private set; }

		/// <summary>A check box with the default settings (<see cref="Style.Check"/>).</summary>
		public ToggleButton()
			: this(Style.Check)
		{
		}
	}
}
