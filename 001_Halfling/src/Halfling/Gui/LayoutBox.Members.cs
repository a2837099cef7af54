using Halfling.Gui.Components.Children;

namespace Halfling.Gui
{
	// Default and component properties of the box whose members are in Gui/Widgets/LayoutBox_TChildTDockedChild.cs.
	public partial class LayoutBox<TChild, TDockedChild>
	{
		private static LayoutBox<TChild, TDockedChild> p_default;

		/// <summary>Children docked to the edges of the box's inner rect.</summary>
		public WidgetDockedChildren<TDockedChild> DockedChildren { get; private set; }

		/// <summary>Children laid out by a layout algorithm in what the docked children leave.</summary>
		public WidgetLayoutChildren<TChild> Children { get; private set; }
	}
}
