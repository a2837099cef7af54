using System;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Menus;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	// State of MenuItem, whose members are in MenuItem.cs.
	public partial class MenuItem : IMenuWithIcon
	{
		#region Fields

		private static MenuItem p_default;
		private EventHandler<EventArgs> e_menuItemClicked;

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
