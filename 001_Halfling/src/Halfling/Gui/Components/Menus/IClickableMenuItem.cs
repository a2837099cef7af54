using System;

namespace Halfling.Gui.Components.Menus
{
	/// <summary>
	/// A menu entry that tells its menu when it was clicked (so the menu can close).
	/// </summary>
	public interface IClickableMenuItem
	{
		event EventHandler<EventArgs> MenuItemClicked;
	}
}
