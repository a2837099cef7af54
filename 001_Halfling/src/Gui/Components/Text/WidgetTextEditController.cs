/*
 * Turns keyboard typing into edits on a text selection. While the component is active it listens
 * to the widget's after-frame-input event, empties the keyboard's typed-character queue and sends
 * each character to the selection provider as a deletion or a replacement. An optional character
 * filter can map characters, and InsertText applies the same filter to whole strings.
 */
using System;
using System.Globalization;
using System.Text;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Text
{
    [SerializeContent(Explicit = true)]
    public partial class WidgetTextEditController : WidgetComponent
    {


        /// <summary>
        /// The setter rejects null, so the input handlers can use the provider without checking it.
        /// </summary>
        public Text.TextSelectionProvider SelectionProvider
        {
            get
            {
                return p_selectionProvider;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                p_selectionProvider = value;
            }
        }

        public WidgetTextEditController(TextSelectionProvider selectionProvider)
        {
            if (selectionProvider == null)
            {
                throw new ArgumentNullException("selectionProvider");
            }

            this.SelectionProvider = selectionProvider;
        }

        public void CopySettingsFrom(WidgetTextEditController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Only the filter is copied; each controller keeps its own selection provider.
            CharFilter = other.CharFilter;
        }

        /// <summary>
        /// Each character goes through the filter, and a result of zero drops it; a filter that
        /// maps digits to zero turns "a1b" into "ab". The result replaces the current selection.
        /// </summary>
        public void InsertText(string text)
        {
            if (CharFilter != null)
            {
                var filtered_textBuilder = new StringBuilder(text.Length);
                for (int i = 0; i < text.Length; i++)
                {
                    char c = CharFilter(text[i]);

                    if (c != (char)0)
                    {
                        filtered_textBuilder.Append(c);
                    }
                }

                text = filtered_textBuilder.ToString();
            }

            SelectionProvider.ReplaceSelectedText(text);
        }


        protected override void OnComponentActivated()
        {
            // Paired with the removal on deactivation; without it the handler would keep editing
            // after deactivation.
            this.Widget.AfterFrameInput += HandleTypedInput;
        }

        protected override void OnComponentDeactivated()
        {
            this.Widget.AfterFrameInput -= HandleTypedInput;
        }

        private void HandleTypedInput(object sender, EventArgs eventArgs)
        {
            

            // Draining the whole queue applies every character typed since the last frame, in
            // order.
            while (App.Keyboard.TypedCharacterCount > 0)
            {
                char character = App.Keyboard.DequeueTypedChar();
                switch (character)
                {
                    // Both deletion codes skip the filter; backspace passes false and the other
                    // code passes true.
                    case '\u0008':
                        SelectionProvider.DeleteTextAtSelection(false);
                        break;
                    case '\u0010':
                        SelectionProvider.DeleteTextAtSelection(true);
                        break;
                    default:
                        // Unlike in InsertText, a zero result is not dropped here; it is a control
                        // character, so the check below rejects it.
                        character = CharFilter?.Invoke(character) ?? character; // if charfilter null just use the character
                        // Control characters other than newline insert nothing, so a tab or
                        // carriage return is discarded.
                        if (!char.IsControl(character) || character == '\n')
                        {
                            SelectionProvider.ReplaceSelectedText(
                                character.ToString((IFormatProvider)CultureInfo.CurrentCulture));
                        }

                        break;
                }
            }
        }

    }
}
