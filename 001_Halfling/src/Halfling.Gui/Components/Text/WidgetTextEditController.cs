#region Using Directives

using System;
using System.Globalization;
using System.Text;
using Halfling.Serialization;

#endregion

namespace Halfling.Gui.Components.Text
{
    /// <summary>
    ///     Handles text editing for a widget.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial class WidgetTextEditController : WidgetComponent
    {
        #region Public Properties

        /// <summary>
        ///     Gets provider which defines the selected text.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        ///     The <see cref="SelectionProvider" /> requires a non-null <see cref="TextSelectionProvider" /> instance.
        /// </exception>
        public TextSelectionProvider SelectionProvider
        {
            get { return this.p_selectionProvider; }
            set { this.p_selectionProvider = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="WidgetTextEditController" /> class.
        /// </summary>
        /// <param name="selectionProvider">
        ///     Provides the text selection.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="selectionProvider" /> is <c>null</c>.</exception>
        public WidgetTextEditController(TextSelectionProvider selectionProvider)
        {
            if (selectionProvider == null)
                throw new ArgumentNullException(nameof(selectionProvider));

            this.SelectionProvider = selectionProvider;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Copy all edit controller settings from another controller.
        /// </summary>
        /// <param name="other">
        ///     The controller to copy from.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="other" /> is <c>null</c>.</exception>
        public void CopySettingsFrom(WidgetTextEditController other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            this.CharFilter = other.CharFilter;
        }

        /// <summary>
        ///     Inserts provided text at the current <see cref="SelectionProvider" /> position, replacing the selected text or
        ///     inserting depending on whether or not there is a current selection.
        /// </summary>
        /// <param name="text">
        ///     The text to insert.
        /// </param>
        public void InsertText(string text)
        {
            if (this.CharFilter != null)
            {
                StringBuilder textBuilder = new StringBuilder(text.Length);
                foreach (char c in text)
                {
                    char filteredChar = this.CharFilter(c);

                    if (filteredChar != '\0')
                    {
                        textBuilder.Append(filteredChar);
                    }
                }
                text = textBuilder.ToString();
            }

            this.SelectionProvider.ReplaceSelectedText(text);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void OnComponentActivated()
        {
            this.Widget.AfterFrameInput += this.HandleTypedInput;
        }

        /// <inheritdoc />
        protected override void OnComponentDeactivated()
        {
            this.Widget.AfterFrameInput -= this.HandleTypedInput;
        }

        private void HandleTypedInput(object sender, EventArgs eventArgs)
        {
            while (App.Keyboard.TypedCharacterCount > 0)
            {
                char typedChar = App.Keyboard.DequeueTypedChar();

                switch (typedChar)
                {
                    // Backspace
                    case '\x8':
                        this.SelectionProvider.DeleteTextAtSelection(false);
                        break;

                    // DEL
                    case '\x10':
                        this.SelectionProvider.DeleteTextAtSelection(true);
                        break;

                    default:
                        typedChar = this.CharFilter?.Invoke(typedChar) ?? typedChar;

                        if (!char.IsControl(typedChar) || typedChar == '\n')
                        {
                            this.SelectionProvider.ReplaceSelectedText(
                                typedChar.ToString(CultureInfo.CurrentCulture));
                        }

                        break;
                }
            }
        }

        #endregion
    }
}
