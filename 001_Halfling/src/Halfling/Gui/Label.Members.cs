using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui
{
	public partial class Label
	{
		/// <summary>
		/// Draws the label's text (font, size, colors, alignment); also the label's desired size provider.
		/// </summary>
		public WidgetTextRenderer TextRenderer { get; private set; }
	}
}
