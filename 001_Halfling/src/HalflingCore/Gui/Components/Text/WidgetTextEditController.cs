/*
 * Turns keyboard input into edits through a TextSelectionProvider. While the controller is active,
 * it drains the typed-character queue after each frame's input and raises CharacterTyped for every
 * character. Backspace and delete become deletions, and other characters pass through CharFilter
 * before insertion. InsertText applies the same filter to a whole string.
 */
using System;
using System.Linq;
using System.Text;
using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Text
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetTextEditController : WidgetComponent
	{
		public event EventHandler<CharTypedEventArgs> CharacterTyped;

		public TextSelectionProvider SelectionProvider
		{
			get => p_selectionProvider;
			set => p_selectionProvider = value ?? throw new ArgumentNullException(nameof(value));
		}

		public WidgetTextEditController(TextSelectionProvider selectionProvider)
		{
			if (selectionProvider == null)
				throw new ArgumentNullException(nameof(selectionProvider));

			this.SelectionProvider = selectionProvider;
		}

		public void CopySettingsFrom(WidgetTextEditController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			// Only the filter is copied; this controller keeps its own selection provider.
			this.CharFilter = other.CharFilter;
		}

		public void InsertText(string text)
		{
			if (CharFilter != null)
			{
				var sb = new StringBuilder(text.Length);

				for (var i = 0; i < text.Length; i++)
				{
					var c = CharFilter(text[i]);

					// A filter result of '\0' drops that character, while any other result is
					// appended in its place.
					if (c != '\0')
						sb.Append(c);
				}

				text = sb.ToString();
			}

			this.SelectionProvider.ReplaceSelectedText(text);
		}

		protected override void OnComponentActivated()
		{
			// Unsubscribing on deactivation stops an inactive controller from consuming typed
			// characters.
			this.Widget.AfterFrameInput += this.HandleTypedInput;
		}

		protected override void OnComponentDeactivated()
		{
			this.Widget.AfterFrameInput -= this.HandleTypedInput;
		}

		private void HandleTypedInput(object sender, EventArgs eventArgs)
		{
			while (App.Keyboard.TypedCharacterCount > 0)
			{
				var c = App.Keyboard.DequeueTypedChar();
				// The event gets the raw character, before filtering, including backspace and
				// delete.
				this.CharacterTyped?.Invoke(this, new CharTypedEventArgs(c));

				switch (c)
				{
					case '\b': //ASCII Backspace
						SelectionProvider.DeleteTextAtSelection(false);
						break;
					case '\x10': //Delete
						SelectionProvider.DeleteTextAtSelection(true);
						break;
					default:
						c = this.CharFilter?.Invoke(c) ?? c;

						// Control characters other than newline are discarded, so a tab is skipped
						// but '\n' is inserted. A '\0' returned by the filter is also a control
						// character, so it is dropped here.
						if (!char.IsControl(c) || c == '\n')
							SelectionProvider.ReplaceSelectedText(c.ToString(System.Globalization.CultureInfo.CurrentCulture));

						break;
				}
			}
		}
	}
}
