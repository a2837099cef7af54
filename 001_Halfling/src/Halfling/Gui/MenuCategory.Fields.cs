using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Droppers;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	// State of MenuCategory, whose members are in MenuCategory.cs.
	public partial class MenuCategory
	{
		#region Fields

		private static MenuCategory p_default;

		#endregion

		#region Properties

		/// <summary>Gets the rect provider that places the icon at the left of the category; the text gets the remainder.</summary>
		public InnerRectProvider IconRectController { get; private set; }

		/// <summary>Gets the sprite of the category's icon.</summary>
		public WidgetSingleSprite IconSprite { get; private set; }

		/// <summary>Gets the sprite drawn behind the icon.</summary>
		public WidgetSingleSprite IconBackingSprite { get; private set; }

		/// <summary>Gets the box that holds the category's items; it is shown while the category has the focus.</summary>
		public ScrollBox MenuBox { get; private set; }

		/// <summary>Gets the rect controller that places the menu box next to the category.</summary>
		public WidgetRelativeRectController MenuBoxRectController { get; private set; }

		/// <summary>Gets the controller of the category's focus: the menu is open while the category has it.</summary>
		public WidgetMenuFocusController FocusController { get; private set; }

		/// <summary>Gets the controller that shows the menu box above the GUI while the menu is open.</summary>
		public WidgetDropTargetController DropTargetController { get; private set; }

		/// <summary>Gets the sounds played when the category opens and closes.</summary>
		public WidgetFocusStateAudio FocusStateAudio { get; private set; }

		/// <summary>Gets the manager of the category's focus, which the focus controller uses: the menu is open while the category has it.</summary>
		public FocusedWidgetManager FocusedWidgetManager { get; private set; }

		#endregion
	}
}
