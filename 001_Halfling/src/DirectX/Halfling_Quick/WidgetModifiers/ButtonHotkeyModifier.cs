/*
 * Sets a button's hotkey from a single key; when App.Keyboard is null, the null-conditional call
 * leaves the hotkey null.
 */
using Halfling.Collections;
using Halfling.Input;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class ButtonHotkeyModifier : BaseQuickWidgetModifier<Button, Key, ButtonHotkeyModifier>
    {
        public ButtonHotkeyModifier(Key value)
            : base(value)
        {
        }

        protected override void Modify(Button widget, Key value)
        {
            widget.Hotkey = App.Keyboard?.CreateHotkey(value);
        }
    }
}
