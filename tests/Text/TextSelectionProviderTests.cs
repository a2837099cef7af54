/*
 * These tests drive a TextSelectionProvider over FieldText, a small IModifiableTextProvider that
 * cuts its text to a maximum length and raises TextChanged only when the stored text really
 * changes. Edits made through the provider are written back through Text. The tests then check the
 * resulting text, the caret index, the clamping of a selection after the text is replaced from
 * outside, the caret's character side, and when SelectionChanged fires.
 */
using System;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Text;
using Xunit;

namespace Halfling.Tests.Text
{
	/// <summary>
	/// TextSelectionProvider: the selection and caret of a text field, and the edits that typing, Backspace/Delete and
	/// paste make through it.
	/// </summary>
	public class TextSelectionProviderTests
	{
		// the text of a text field: optionally cut to a maximum length, like TextEditField.TextFieldWidget.Text
		private sealed class FieldText : IModifiableTextProvider
		{
			private string _text;
			/// <summary>
			/// The default of int.MaxValue means no real limit.
			/// </summary>
			private readonly int _maxLength;

			public FieldText(string text, int maxLength = int.MaxValue)
			{
				_text = text;
				_maxLength = maxLength;
			}

			public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

			public string Text
			{
				get { return _text; }
				set
				{
					// Remove(n) keeps the first n characters. With a limit of 4, "abcdefgh"
					// becomes "abcd".
					if (value.Length > _maxLength)
						value = value.Remove(_maxLength);
					// The comparison runs after the cut, so a paste that is cut away entirely
					// raises no event.
					if (value == _text)
						return;
					string old = _text;
					_text = value;
					// The event carries the old and new text. After an outside set, the selection
					// ends up inside the new text.
					TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(old, value));
				}
			}
		}

		[Fact]
		public void TypingInsertsAtTheCaretAndMovesItOn()
		{
			var text = new FieldText("helo");
			var selection = new TextSelectionProvider(text);
			// The caret moves to index 3 without selecting anything. Inserting "l" there turns
			// "helo" into "hello" and leaves the caret at 4.
			selection.MoveCaret(3, false);

			selection.ReplaceSelectedText("l");

			Assert.Equal("hello", text.Text);
			Assert.Equal(4, selection.SelectionEndIndex);
			Assert.False(selection.HasSelection);
		}

		[Fact]
		public void TypingOverASelectionReplacesIt()
		{
			var text = new FieldText("old name");
			var selection = new TextSelectionProvider(text);
			selection.SelectAll();

			selection.ReplaceSelectedText("new");

			Assert.Equal("new", text.Text);
			Assert.Equal(3, selection.SelectionEndIndex);
		}

		[Fact]
		public void BackspaceDeletesBeforeTheCaretAndDeleteAfterIt()
		{
			var text = new FieldText("abcd");
			var selection = new TextSelectionProvider(text);
			selection.MoveCaret(2, false);

			// false means Backspace. From caret 2 in "abcd" it removes 'b', giving "acd" with the
			// caret at 1. The true call then removes the 'c' after the caret, giving "ad", and the
			// caret stays at 1.
			selection.DeleteTextAtSelection(false);
			Assert.Equal("acd", text.Text);
			Assert.Equal(1, selection.SelectionEndIndex);

			selection.DeleteTextAtSelection(true);
			Assert.Equal("ad", text.Text);
			Assert.Equal(1, selection.SelectionEndIndex);
		}

		[Fact]
		public void BackspaceAtTheStartAndDeleteAtTheEndChangeNothing()
		{
			var text = new FieldText("ab");
			var selection = new TextSelectionProvider(text);

			// A new provider starts with the caret at 0, so Backspace has nothing to remove.
			// Delete at index 2 is likewise a no-op.
			selection.DeleteTextAtSelection(false);
			selection.PutCaretAtEndOfText();
			selection.DeleteTextAtSelection(true);

			Assert.Equal("ab", text.Text);
			Assert.Equal(2, selection.SelectionEndIndex);
		}

		[Fact]
		public void DeletingASelectionRemovesOnlyTheSelectedCharacters()
		{
			var text = new FieldText("abcdef");
			var selection = new TextSelectionProvider(text);
			// The ends are given high first (4, then 1), yet the selected text is still characters
			// 1 to 3. Deleting it leaves the caret at the lower end.
			selection.Select(4, 1);
			Assert.Equal("bcd", selection.SelectedText);

			selection.DeleteTextAtSelection(true);

			Assert.Equal("aef", text.Text);
			Assert.Equal(1, selection.SelectionEndIndex);
		}

		[Fact]
		public void PastingPastTheMaximumLengthLeavesTheCaretAtTheEndOfTheCutText()
		{
			var text = new FieldText("ab", maxLength: 4);
			var selection = new TextSelectionProvider(text);
			selection.PutCaretAtEndOfText();

			// "ab" plus "cdefgh" is cut to "abcd", so the caret lands at 4, not at 8.
			selection.ReplaceSelectedText("cdefgh");

			Assert.Equal("abcd", text.Text);
			Assert.Equal(4, selection.SelectionEndIndex);
		}

		[Fact]
		public void TextSetFromOutsideKeepsTheSelectionInsideIt()
		{
			var text = new FieldText("a long text");
			var selection = new TextSelectionProvider(text);
			selection.SelectAll();

			// The whole selection, 0 to 11, shrinks to 0 to 3 to fit the new three-character text.
			text.Text = "abc";

			Assert.Equal(0, selection.SelectionStartIndex);
			Assert.Equal(3, selection.SelectionEndIndex);
			Assert.Equal("abc", selection.SelectedText);
		}

		[Fact]
		public void TheCaretAtTheEndStandsRightOfTheLastCharacter()
		{
			var text = new FieldText("abc");
			var selection = new TextSelectionProvider(text);

			selection.MoveCaret(1, false);
			Assert.Equal(new CaretLocation(1, CaretLocation.CharSide.Left), selection.SelectionEnd);

			selection.PutCaretAtEndOfText();
			// At the end of "abc" the caret sits on the right side of character 2, which ToIndex
			// turns into index 3.
			Assert.Equal(new CaretLocation(2, CaretLocation.CharSide.Right), selection.SelectionEnd);
			Assert.Equal(3, TextSelectionProvider.ToIndex(selection.SelectionEnd));
		}

		[Fact]
		public void SelectionChangedIsRaisedOnlyWhenTheSelectionMoves()
		{
			var selection = new TextSelectionProvider(new FieldText("abc"));
			int raised = 0;
			TextSelectionEventArgs last = null;
			selection.SelectionChanged += (s, e) => { raised++; last = e; };

			selection.Select(0, 2);
			// Repeating the same selection raises nothing. MoveCaret with true extends from start
			// 0 to end 3, so there are two events, and the last one has old end 2.
			selection.Select(0, 2);
			selection.MoveCaret(3, true);

			Assert.Equal(2, raised);
			Assert.Equal(2, last.OldEnd);
			Assert.Equal(0, last.NewStart);
			Assert.Equal(3, last.NewEnd);
		}
	}
}
