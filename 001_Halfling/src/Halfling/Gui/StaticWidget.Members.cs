using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui
{
	// Component property of the widget whose members are in Halfling/Halfling/Gui/StaticWidget.cs.
	public partial class StaticWidget
	{
		/// <summary>The nine-slice background of this widget.</summary>
		public WidgetNineSlice NineSlice { get; private set; }
	}
}
