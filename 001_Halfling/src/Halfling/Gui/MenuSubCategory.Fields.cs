using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	// State of MenuSubCategory, whose members are in MenuSubCategory.cs.
	public partial class MenuSubCategory
	{
		#region Fields

		private static MenuSubCategory p_default;

		#endregion

		#region Properties

		/// <summary>Gets the rect provider that places the arrow at the right of the item.</summary>
		public InnerRectProvider ArrowRectController { get; private set; }

		/// <summary>Gets the arrow shown while the item is enabled.</summary>
		public WidgetNineSlice ArrowNineSlice { get; private set; }

		/// <summary>Gets the arrow shown while the item is disabled.</summary>
		public WidgetNineSlice ArrowDisabledNineSlice { get; private set; }

		#endregion
	}
}
