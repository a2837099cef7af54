/*
 * Sets a button's hotkey from a key combination, and compares combinations with SequenceEqual
 * rather than by reference, so two separately built arrays can count as the same value.
 */
using System;

using Halfling.Input;
using Halfling.Collections;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class ButtonHotkeyComboModifier : BaseQuickWidgetModifier<Button, Key[], ButtonHotkeyComboModifier>
    {
        public ButtonHotkeyComboModifier(Key[] value)
            : base(value)
        {
        }

        protected override void Modify(Button widget, Key[] value)
        {
            // A null array, or a null App.Keyboard, clears the hotkey instead of creating one.
            widget.Hotkey = value == null ? null : App.Keyboard?.CreateHotkey(value);
        }

        protected override bool ValuesEqual(Key[] val1, Key[] val2)
        {
            if (val1 == val2)
            {
                return true;
            }
            if (val1 == null)
            {
                return val2 == null;
            }
            if (val2 == null)
            {
                return false;
            }
            return val1.SequenceEqual(val2);
        }
    }
}
