using Halfling.Gui.Components.Children;

namespace Halfling.Gui
{
	// Component property of the box whose members are in Halfling/Halfling/Gui/SimpleBox.cs.
	public partial class SimpleBox<TChild>
	{
		/// <summary>The children of this box, laid out in its nine-slice's inner rect.</summary>
		public WidgetChildren<TChild> Children { get; private set; }
	}
}
