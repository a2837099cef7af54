/*
 * Adds numeric edit fields to a quick GUI. Each public pair for a built-in numeric type hands that
 * type's TryParse and a character filter to one shared generic routine. The ref overloads write
 * any change back to the caller's variable, while the by-value overloads return the possibly
 * updated copy. The shared routine does different work depending on the GUI phase. In the
 * declaration phase it creates the widget and shows the current value; in the output phase it
 * reads the text back and commits a parsed value only once the field is no longer focused.
 */
using System;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.Widgets;
using Halfling.Input;

namespace Halfling.Gui.Quick
{
    public static class NumberWidgetExtensions
    {
        /// <summary>
        /// Any change is written straight into the caller's variable through the ref parameter.
        /// </summary>
        public static void ByteEditField(this IQuickGui gui, ref byte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            // The filter only limits which characters can be typed, and range is checked by the
            // parse. For example, "300" passes the unsigned filter, but byte.TryParse rejects it,
            // so the value stays unchanged.
            NumberEditField(gui, ref value, byte.TryParse, CharFilters.UnsignedInteger, modifiers);
        }

        /// <summary>
        /// The parameter is a local copy, so returning it is the only way the caller sees an edit.
        /// If nothing was committed, the input comes back as it was.
        /// </summary>
        public static byte ByteEditField(this IQuickGui gui, byte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, byte.TryParse, CharFilters.UnsignedInteger, modifiers);
            return value;
        }


        public static void SByteEditField(this IQuickGui gui, ref sbyte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            // Signed types use the signed filter so a leading minus sign can be typed.
            NumberEditField(gui, ref value, sbyte.TryParse, CharFilters.SignedInteger, modifiers);
        }

        public static sbyte SByteEditField(this IQuickGui gui, sbyte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, sbyte.TryParse, CharFilters.SignedInteger, modifiers);
            return value;
        }


        public static void Int16EditField(this IQuickGui gui, ref short value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, short.TryParse, CharFilters.SignedInteger, modifiers);
        }

        public static short Int16EditField(this IQuickGui gui, short value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, short.TryParse, CharFilters.SignedInteger, modifiers);
            return value;
        }


        public static void UInt16EditField(this IQuickGui gui, ref ushort value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, ushort.TryParse, CharFilters.UnsignedInteger, modifiers);
        }

        public static ushort UInt16EditField(this IQuickGui gui, ushort value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, ushort.TryParse, CharFilters.UnsignedInteger, modifiers);
            return value;
        }


        public static void Int32EditField(this IQuickGui gui, ref int value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, int.TryParse, CharFilters.SignedInteger, modifiers);
        }

        public static int Int32EditField(this IQuickGui gui, int value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, int.TryParse, CharFilters.SignedInteger, modifiers);
            return value;
        }


        public static void UInt32EditField(this IQuickGui gui, ref uint value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, uint.TryParse, CharFilters.UnsignedInteger, modifiers);
        }

        public static uint UInt32EditField(this IQuickGui gui, uint value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, uint.TryParse, CharFilters.UnsignedInteger, modifiers);
            return value;
        }


        public static void Int64EditField(this IQuickGui gui, ref long value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, long.TryParse, CharFilters.SignedInteger, modifiers);
        }

        public static long Int64EditField(this IQuickGui gui, long value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, long.TryParse, CharFilters.SignedInteger, modifiers);
            return value;
        }


        public static void UInt64EditField(this IQuickGui gui, ref ulong value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, ulong.TryParse, CharFilters.UnsignedInteger, modifiers);
        }

        public static ulong UInt64EditField(this IQuickGui gui, ulong value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, ulong.TryParse, CharFilters.UnsignedInteger, modifiers);
            return value;
        }


        public static void SingleEditField(this IQuickGui gui, ref float value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            // Floating-point and decimal types use the decimal filter. Both the text shown
            // (value.ToString()) and the text parsed back (float.TryParse without a culture
            // argument) follow the current culture.
            NumberEditField(gui, ref value, float.TryParse, CharFilters.SignedDecimal, modifiers);
        }

        public static float SingleEditField(this IQuickGui gui, float value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, float.TryParse, CharFilters.SignedDecimal, modifiers);
            return value;
        }


        public static void DoubleEditField(this IQuickGui gui, ref double value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, double.TryParse, CharFilters.SignedDecimal, modifiers);
        }

        public static double DoubleEditField(this IQuickGui gui, double value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, double.TryParse, CharFilters.SignedDecimal, modifiers);
            return value;
        }


        public static void DecimalEditField(this IQuickGui gui, ref decimal value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, decimal.TryParse, CharFilters.SignedDecimal, modifiers);
        }

        public static decimal DecimalEditField(this IQuickGui gui, decimal value, params IQuickWidgetModifier<TextEditField>[] modifiers)
        {
            NumberEditField(gui, ref value, decimal.TryParse, CharFilters.SignedDecimal, modifiers);
            return value;
        }


        /// <summary>
        /// This signature matches the two-argument TryParse of every numeric type used above, so
        /// method groups such as int.TryParse convert to it directly.
        /// </summary>
        private delegate bool TryParseFunc<TNum>(string text, out TNum value);

        /// <summary>
        /// The IEquatable constraint provides the Equals call used to skip commits when the parsed
        /// number equals the current one.
        /// </summary>
        private static void NumberEditField<TNum>(IQuickGui gui, ref TNum value, TryParseFunc<TNum> tryParse, CharFilter charFilter, IQuickWidgetModifier<TextEditField>[] modifiers)
            where TNum : IEquatable<TNum>
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    {
                        // The output case retrieves the widget with the same type instance and
                        // modifiers array, which is how the two phases refer to one widget.
                        var textWidget = gui.DeclareWidget(WidgetTypes.NumberEditFieldType.Instance, modifiers);
                        textWidget.TextEditController.CharFilter = charFilter;
                        // While the user is editing, the text is left alone; otherwise every
                        // declaration would overwrite their typing with the stored value.
                        if (!textWidget.FocusController.IsFocused)
                            textWidget.Text = value.ToString();
                        break;
                    }
                case QuickGuiPhase.Output:
                    {
                        TextEditField textWidget;
                        if (gui.TryRetrieveWidget(WidgetTypes.NumberEditFieldType.Instance, out textWidget, modifiers))
                        {
                            // Pressing Enter while editing gives up focus. Because this happens
                            // before the check below, the edit is committed in the same call.
                            if (textWidget.FocusController.IsFocused &&
                                App.Keyboard.KeyWasPressed(Key.ViEnter))
                                textWidget.FocusController.RelinquishFocus();

                            TNum parsed;
                            // Three conditions must hold to commit: the field is unfocused, the
                            // text parses, and the result differs. Example: the value is 5, the
                            // user types 12 and presses Enter, so focus is released, 12 parses, 12
                            // differs from 5, and the value becomes 12. If the text is just "-",
                            // the parse fails and 5 is kept; the next declaration while unfocused
                            // puts "5" back in the field.
                            if (!textWidget.FocusController.IsFocused &&
                                tryParse(textWidget.Text, out parsed) &&
                                !parsed.Equals(value))
                            {
                                value = parsed;
                                // This runs only when the value actually changed, not on every
                                // output pass.
                                gui.InvalidateFutureRetrievals();
                            }
                        }

                        break;
                    }
                // Any phase other than these two throws, naming the phase in the message.
                default:
                    throw new NotSupportedException(
                        string.Format("Unknown QuickGuiPhase '{0}'.", gui.Phase));
            }
        }
    }
}
