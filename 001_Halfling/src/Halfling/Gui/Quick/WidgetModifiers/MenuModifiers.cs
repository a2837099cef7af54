/*
 * Sets the icon of a menu implementing IMenuWithIcon from a given sprite.
 */
using Halfling.Gui.Components.Menus;
using Halfling.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class MenuIconModifier : BaseQuickWidgetModifier<IMenuWithIcon, ISprite, MenuIconModifier>
    {
        public MenuIconModifier(ISprite value) : base(value)
        {

        }
        protected override void Modify(IMenuWithIcon widget, ISprite value)
        {
            // A null sprite turns the icon sprite off and any other sprite turns it on;
            // CopySpriteFrom is still called with the value in both cases.
            widget.IconSprite.SelfActive = (value != null);
            widget.IconSprite.CopySpriteFrom(value);
        }
    }
}
