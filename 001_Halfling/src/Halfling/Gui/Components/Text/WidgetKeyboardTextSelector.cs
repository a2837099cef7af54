using System;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Graphics;
using Halfling.Input;
using Halfling.Timing;

namespace Halfling.Gui.Components.Text
{
	// Halfling.Gui has an InputButton of its own; the keys here are keyboard buttons.
	using InputButton = Halfling.Input.InputButton;

	/// <summary>
	/// Moves the caret of a <see cref="TextSelectionProvider"/> with the arrow, Home and End keys (holding a key repeats
	/// the move), extends the selection while <see cref="AppendSelectionKey"/> is held, and selects all text with
	/// <see cref="CommandKey"/> + <see cref="SelectAllKey"/>.
	/// </summary>
	public class WidgetKeyboardTextSelector : WidgetComponent, IInputFilterSuppressor
	{
		#region Fields

		private readonly TextSelectionProvider _selection;
		private readonly WidgetTextRenderer _textRenderer;
		private readonly Repeater _repeater;
		private InputButton _heldKey;
		private bool _suppressInputFiltering;

		#endregion

		#region Constructor

		public WidgetKeyboardTextSelector(TextSelectionProvider selection, WidgetTextRenderer textRenderer)
		{
			_selection = selection ?? throw new ArgumentNullException(nameof(selection));
			_textRenderer = textRenderer ?? throw new ArgumentNullException(nameof(textRenderer));

			HoldInitialRepeatInterval = Time.FromSeconds(0.5);
			HoldRepeatInterval = Time.FromSeconds(0.05);
			_repeater = new Repeater(HoldInitialRepeatInterval, HoldRepeatInterval);

			Keyboard keyboard = App.Keyboard;
			if (keyboard != null)
			{
				AppendSelectionKey = keyboard.ViShift;
				CommandKey = keyboard.ViControl;
				BeginKey = keyboard.ViHome;
				EndKey = keyboard.ViEnd;
				PrevKey = keyboard.ViLeftArrow;
				NextKey = keyboard.ViRightArrow;
				UpKey = keyboard.ViUpArrow;
				DownKey = keyboard.ViDownArrow;
				SelectAllKey = keyboard.ViA;
			}
		}

		#endregion

		#region Properties

		/// <summary>While held, caret moves extend the selection instead of collapsing it.</summary>
		public InputButton AppendSelectionKey { get; set; }

		/// <summary>The modifier that has to be held with <see cref="SelectAllKey"/>.</summary>
		public InputButton CommandKey { get; set; }

		/// <summary>Moves the caret to the start of its line.</summary>
		public InputButton BeginKey { get; set; }

		/// <summary>Moves the caret to the end of its line.</summary>
		public InputButton EndKey { get; set; }

		/// <summary>Moves the caret one character back.</summary>
		public InputButton PrevKey { get; set; }

		/// <summary>Moves the caret one character forward.</summary>
		public InputButton NextKey { get; set; }

		/// <summary>Moves the caret to the line above.</summary>
		public InputButton UpKey { get; set; }

		/// <summary>Moves the caret to the line below.</summary>
		public InputButton DownKey { get; set; }

		/// <summary>With <see cref="CommandKey"/>, selects all text.</summary>
		public InputButton SelectAllKey { get; set; }

		/// <summary>Time from pressing a key to its first repeat.</summary>
		public Time HoldInitialRepeatInterval { get; set; }

		/// <summary>Time between repeats while a key is held.</summary>
		public Time HoldRepeatInterval { get; set; }

		bool IInputFilterSuppressor.SuppressInputFiltering => _suppressInputFiltering;

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetKeyboardTextSelector other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			AppendSelectionKey = other.AppendSelectionKey;
			CommandKey = other.CommandKey;
			BeginKey = other.BeginKey;
			EndKey = other.EndKey;
			PrevKey = other.PrevKey;
			NextKey = other.NextKey;
			UpKey = other.UpKey;
			DownKey = other.DownKey;
			SelectAllKey = other.SelectAllKey;
			HoldInitialRepeatInterval = other.HoldInitialRepeatInterval;
			HoldRepeatInterval = other.HoldRepeatInterval;
		}

		protected override void OnComponentActivated()
		{
			Widget.AfterFrameInput += OnAfterFrameInput;
		}

		protected override void OnComponentDeactivated()
		{
			Widget.AfterFrameInput -= OnAfterFrameInput;
			_heldKey = null;
		}

		private void OnAfterFrameInput(object sender, EventArgs e)
		{
			// the text field's input filter blocks these keys for the rest of the GUI; let them through while reading
			_suppressInputFiltering = true;
			try
			{
				HandleKeys();
			}
			finally
			{
				_suppressInputFiltering = false;
			}
		}

		private void HandleKeys()
		{
			bool extend = IsDown(AppendSelectionKey);

			if (IsDown(CommandKey) && WasPressed(SelectAllKey))
			{
				_selection.SelectAll();
				return;
			}

			InputButton[] moveKeys = { PrevKey, NextKey, UpKey, DownKey, BeginKey, EndKey };
			InputButton pressed = null;
			foreach (InputButton key in moveKeys)
			{
				if (WasPressed(key))
				{
					pressed = key;
					break;
				}
			}

			if (pressed != null)
			{
				_heldKey = pressed;
				_repeater.InitialInterval = HoldInitialRepeatInterval;
				_repeater.RepeatInterval = HoldRepeatInterval;
				_repeater.Reset();
				if (App.Clock != null)
					_repeater.Tick(App.Clock.Time);
				Move(pressed, extend);
				return;
			}

			if (_heldKey != null)
			{
				if (!_heldKey.IsDown)
					_heldKey = null;
				else if (App.Clock != null && _repeater.Tick(App.Clock.Time))
					Move(_heldKey, extend);
			}
		}

		private void Move(InputButton key, bool extend)
		{
			string text = _selection.Text;
			int caret = _selection.SelectionEndIndex;
			int target;

			if (key == PrevKey)
			{
				// without Shift, Left on a selection collapses it to its start
				target = !extend && _selection.HasSelection ? _selection.SelectionMin : caret - 1;
			}
			else if (key == NextKey)
			{
				target = !extend && _selection.HasSelection ? _selection.SelectionMax : caret + 1;
			}
			else if (key == BeginKey)
			{
				target = caret > 0 ? text.LastIndexOf('\n', caret - 1) + 1 : 0;
			}
			else if (key == EndKey)
			{
				int newline = text.IndexOf('\n', caret);
				target = newline < 0 ? text.Length : newline;
			}
			else if (key == UpKey || key == DownKey)
			{
				target = GetVerticalTarget(key == UpKey, caret, text);
			}
			else
				return;

			_selection.MoveCaret(target, extend);
		}

		private int GetVerticalTarget(bool up, int caret, string text)
		{
			if (text.Length > 0 && _textRenderer.IsActive && !_textRenderer.XmlFormatting)
			{
				CaretLocation? loc = up
					? _textRenderer.GetBestCaretLocationAbove(_selection.SelectionEnd)
					: _textRenderer.GetBestCaretLocationBelow(_selection.SelectionEnd);
				if (loc != null)
					return TextSelectionProvider.ToIndex(loc.Value);
			}

			// no line above/below: to the start or end of the text
			return up ? 0 : text.Length;
		}

		private static bool IsDown(InputButton key)
		{
			return key != null && key.IsDown;
		}

		private static bool WasPressed(InputButton key)
		{
			return key != null && key.WasPressed;
		}

		#endregion
	}
}
