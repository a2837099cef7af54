using System;
using Halfling.Graphics.Text;

namespace Halfling.Gui.Components.Text
{
	/// <summary>
	/// The selection of a text field: an anchor (<see cref="SelectionStartIndex"/>) and the caret
	/// (<see cref="SelectionEndIndex"/>), both counted in characters between 0 and the text's length.
	/// Edits replace or delete the selected characters of the provider's text (a text field's widget).
	/// </summary>
	public class TextSelectionProvider
	{
		#region Fields

		private readonly IModifiableTextProvider _textField;
		private int _start;
		private int _end;

		#endregion

		#region Events

		public event EventHandler<TextSelectionEventArgs> SelectionChanged;

		#endregion

		#region Constructor

		public TextSelectionProvider(IModifiableTextProvider textField)
		{
			_textField = textField ?? throw new ArgumentNullException(nameof(textField));
			_textField.TextChanged += OnTextChanged;
		}

		#endregion

		#region Properties

		/// <summary>The text the selection is in.</summary>
		public string Text => _textField.Text;

		/// <summary>Where the selection began (the anchor), in characters.</summary>
		public int SelectionStartIndex => _start;

		/// <summary>Where the caret is, in characters.</summary>
		public int SelectionEndIndex => _end;

		/// <summary>The first selected character.</summary>
		public int SelectionMin => Math.Min(_start, _end);

		/// <summary>One past the last selected character.</summary>
		public int SelectionMax => Math.Max(_start, _end);

		/// <summary>True if at least one character is selected.</summary>
		public bool HasSelection => _start != _end;

		/// <summary>The selected characters.</summary>
		public string SelectedText => Text.Substring(SelectionMin, SelectionMax - SelectionMin);

		/// <summary>The anchor as a caret location of the text renderer.</summary>
		public CaretLocation SelectionStart => ToCaretLocation(_start);

		/// <summary>The caret as a caret location of the text renderer.</summary>
		public CaretLocation SelectionEnd => ToCaretLocation(_end);

		#endregion

		#region Methods

		/// <summary>Selects from <paramref name="start"/> to <paramref name="end"/> (the caret); both are clamped to the text.</summary>
		public void Select(int start, int end)
		{
			int length = Text.Length;
			start = Clamp(start, length);
			end = Clamp(end, length);
			if (start == _start && end == _end)
				return;

			var e = new TextSelectionEventArgs(_start, _end, start, end);
			_start = start;
			_end = end;
			SelectionChanged?.Invoke(this, e);
		}

		/// <summary>Moves the caret to <paramref name="index"/>; keeps the anchor if <paramref name="extend"/>, else collapses the selection.</summary>
		public void MoveCaret(int index, bool extend)
		{
			Select(extend ? _start : index, index);
		}

		public void SelectAll()
		{
			Select(0, Text.Length);
		}

		public void PutCaretAtEndOfText()
		{
			Select(Text.Length, Text.Length);
		}

		/// <summary>Replaces the selected characters (or inserts at the caret) and puts the caret after the new text.</summary>
		public void ReplaceSelectedText(string text)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			int min = SelectionMin;
			_textField.Text = Text.Remove(min, SelectionMax - min).Insert(min, text);

			// the field may have cut the text to its maximum length
			int caret = Math.Min(min + text.Length, _textField.Text.Length);
			Select(caret, caret);
		}

		/// <summary>
		/// Deletes the selected characters; with no selection, deletes the character after the caret
		/// (<paramref name="forward"/>, the Delete key) or before it (Backspace).
		/// </summary>
		public void DeleteTextAtSelection(bool forward)
		{
			if (HasSelection)
			{
				ReplaceSelectedText("");
				return;
			}

			string text = Text;
			int caret = _end;
			if (forward)
			{
				if (caret >= text.Length)
					return;
				_textField.Text = text.Remove(caret, 1);
				Select(caret, caret);
			}
			else
			{
				if (caret <= 0)
					return;
				_textField.Text = text.Remove(caret - 1, 1);
				Select(caret - 1, caret - 1);
			}
		}

		/// <summary>The character index that a caret location of the text renderer stands for.</summary>
		public static int ToIndex(CaretLocation caretLoc)
		{
			return caretLoc.NextCharIndex;
		}

		private CaretLocation ToCaretLocation(int index)
		{
			int length = Text.Length;
			if (index < length || length == 0)
				return new CaretLocation(index, CaretLocation.CharSide.Left);
			return new CaretLocation(length - 1, CaretLocation.CharSide.Right);
		}

		private static int Clamp(int index, int length)
		{
			return index < 0 ? 0 : (index > length ? length : index);
		}

		private void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			// text set from outside: keep the selection inside the new text
			Select(_start, _end);
		}

		#endregion
	}
}
