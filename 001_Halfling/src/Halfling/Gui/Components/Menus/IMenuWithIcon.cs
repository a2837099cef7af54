using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Components.Menus
{
	/// <summary>
	/// A menu entry that shows an icon sprite next to its text (menu items, toggle items, categories).
	/// </summary>
	public interface IMenuWithIcon
	{
		WidgetSingleSprite IconSprite { get; }
	}
}
