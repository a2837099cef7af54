/*
 * Sets the secondary hotkey on the button's input state controller from one key; with a null
 * App.Keyboard, the null-conditional call stores null.
 */
using Halfling.Collections;
using Halfling.Input;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class ButtonSecondaryHotkeyModifier : BaseQuickWidgetModifier<Button, Key, ButtonSecondaryHotkeyModifier>
    {
        public ButtonSecondaryHotkeyModifier(Key value)
            : base(value)
        {
        }

        protected override void Modify(Button widget, Key value)
        {
            widget.InputStateController.SecondaryHotkey = App.Keyboard?.CreateHotkey(value);
        }
    }
}
