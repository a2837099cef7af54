using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Text;

namespace Halfling.Gui
{
	public partial class Button
	{
		#region Fields

		private static Button p_default;
		private string p_text;
		private ITextProvider p_textProvider;

		#endregion

		#region Components

		/// <summary>Text drawn while the button is in its normal (or inactive) state.</summary>
		public WidgetTextRenderer StateNormalTextRenderer { get; private set; }
		/// <summary>Text drawn while the mouse is over the button.</summary>
		public WidgetTextRenderer StateHighlightedTextRenderer { get; private set; }
		/// <summary>Text drawn while the button is pressed (by mouse or hotkey).</summary>
		public WidgetTextRenderer StatePressedTextRenderer { get; private set; }
		/// <summary>Text drawn while the button is disabled.</summary>
		public WidgetTextRenderer StateDisabledTextRenderer { get; private set; }
		/// <summary>Turns presses and releases into clicks.</summary>
		public WidgetClickController ClickController { get; private set; }
		/// <summary>Sound played when the button is clicked.</summary>
		public WidgetTriggeredAudio ClickAudio { get; private set; }

		#endregion
	}
}
