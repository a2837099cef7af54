/*
 * Shows a menu's icon only when a sprite is given. A null value deactivates the icon component,
 * and then the given sprite is copied into it.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Gui.Components.Menus;

  public sealed class MenuIconModifier : BaseQuickWidgetModifier<IMenuWithIcon, Graphics.ISprite, MenuIconModifier>
  {
    public MenuIconModifier(Graphics.ISprite value)
      : base(value)
    { }

    protected override void Modify(IMenuWithIcon widget, Graphics.ISprite value)
    {
      widget.IconSprite.ComponentActive = value != null;
      widget.IconSprite.CopySpriteFrom(value);
    }
  }
}
