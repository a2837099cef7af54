using System;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Menus;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	// State of MenuToggleItem, whose members are in MenuToggleItem.cs.
	public partial class MenuToggleItem : IMenuWithIcon
	{
		#region Fields

		private static MenuToggleItem p_defaultCheck;
		private static MenuToggleItem p_defaultRadio;
		private EventHandler<EventArgs> e_menuItemClicked;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a check-style toggle item with the settings of <see cref="DefaultCheck"/>.
		/// </summary>
		public MenuToggleItem()
			: this(MenuToggleItem.DefaultCheck)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets whether clicking the item tells its menu to close.
		/// </summary>
		[Serialization.Serialize(Optional = true)]
		public bool CloseWhenClicked { get; set; }

		/// <summary>
		/// Gets the rect provider that places the icon at the left of the item; the text gets the remainder.
		/// </summary>
		public InnerRectProvider IconRectController { get; private set; }

		/// <summary>
		/// Gets the sprite of the item's icon.
		/// </summary>
		public WidgetSingleSprite IconSprite { get; private set; }

		/// <summary>
		/// Gets the sprite drawn behind the icon.
		/// </summary>
		public WidgetSingleSprite IconBackingSprite { get; private set; }

		#endregion
	}
}
