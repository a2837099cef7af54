/*
 * Sets the secondary hotkey on the button's input state controller from a key combination, and
 * compares combinations with SequenceEqual rather than by reference.
 */
using System;

using Halfling.Input;
using Halfling.Collections;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class ButtonSecondaryHotkeyComboModifier : BaseQuickWidgetModifier<Button, Key[], ButtonSecondaryHotkeyComboModifier>
    {
        public ButtonSecondaryHotkeyComboModifier(Key[] value)
            : base(value)
        {
        }

        protected override void Modify(Button widget, Key[] value)
        {
            widget.InputStateController.SecondaryHotkey = value == null ? null : App.Keyboard?.CreateHotkey(value);
        }

        /// <summary>
        /// The same reference or two nulls are equal and exactly one null is unequal, so
        /// SequenceEqual only ever sees two non-null arrays.
        /// </summary>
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
