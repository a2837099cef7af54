using System;
using System.Text;
using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Text
{
    /// <summary>
    ///     A component that drives text editing behavior. This component is best used with
    ///     <see cref="WidgetTextDisplayComponent"/>.
    ///     
    ///     You can specify a set of characters that are valid for typing using <see
    ///     cref="WidgetComponent.CharFilter"/>.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTextEditController : WidgetComponent
    {
        /// <summary>
        ///     Fires when the controller receives a typed character. This event fires before any text
        ///     processing begins, so all typing events will be fired, even if they will not affect the
        ///     text area. 
        /// </summary>
        public event EventHandler<CharTypedEventArgs> CharacterTyped;

        /// <summary>
        ///     Gets or sets a sorted selection provider. This value will never be null.
        /// </summary>
        public TextSelectionProvider SelectionProvider
        {
            get => p_selectionProvider;
            set => p_selectionProvider = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        ///     Initializes a text edit controller.
        /// </summary>
        /// <param name="selectionProvider">
        ///     The selection provider to drive the controller with.
        /// </param>
        public WidgetTextEditController(TextSelectionProvider selectionProvider)
        {
            if (selectionProvider == null)
                throw new ArgumentNullException(nameof(selectionProvider));

            SelectionProvider = selectionProvider;
        }

        public void CopySettingsFrom(WidgetTextEditController other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            CharFilter = other.CharFilter;
        }

        /// <summary>
        /// Inserts the specified text using the selection provder.
        /// </summary>
        public void InsertText(string text)
        {
            if (CharFilter != null) {
                var builder = new StringBuilder(text.Length);
                for (int i = 0; i < text.Length; i++) {
                    char c = CharFilter(text[i]);
                    if (c != '\0')
                        builder.Append(c);
                }

                text = builder.ToString();
            }

            SelectionProvider.ReplaceSelectedText(text);
        }

        protected override void OnComponentActivated()
        {
            Widget.AfterFrameInput += HandleTypedInput;
        }

        protected override void OnComponentDeactivated()
        {
            Widget.AfterFrameInput -= HandleTypedInput;
        }

        private void HandleTypedInput(object sender, EventArgs eventArgs)
        {
            while (App.Keyboard.TypedCharacterCount > 0) {
                char typedChar = App.Keyboard.DequeueTypedChar();

                // fire the event first, even if the char will not be handled
                CharacterTyped?.Invoke(this, new CharTypedEventArgs(typedChar));

                switch (typedChar) {
                    case '\b':
                        SelectionProvider.DeleteTextAtSelection(false);
                        break;
                    case '\u0010':
                        SelectionProvider.DeleteTextAtSelection(true);
                        break;
                    default:
                        typedChar = CharFilter?.Invoke(typedChar) ?? typedChar;
                        if (!char.IsControl(typedChar) || typedChar == '\n')
                            SelectionProvider.ReplaceSelectedText(typedChar.ToString());
                        break;
                }
            }
        }
    }
}
