/*
 * Turns presses and drags of the global interaction button over a widget's text into caret moves
 * on a shared TextSelectionProvider. Each frame after input, a fresh press inside the widget is
 * mapped to a character index through the text renderer and starts a drag. While the button stays
 * down, later frames extend the selection to the mouse and raise SelectingText. Deactivation
 * unsubscribes and ends any drag.
 */
using System;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Graphics;
using Halfling.Input;

namespace Halfling.Gui.Components.Text
{
	/// <summary>
	/// Puts the caret of a <see cref="TextSelectionProvider"/> where <see cref="Widget.GlobalDefaultInteractionButton"/> is
	/// pressed on the text, and selects text while the button is dragged (Shift + press extends the selection).
	/// </summary>
	public class WidgetMouseTextSelector : WidgetComponent
	{
		#region Fields

		private readonly TextSelectionProvider _selection;
		private readonly WidgetTextRenderer _textRenderer;

		#endregion

		#region Events

		/// <summary>Raised each frame while text is being selected by dragging.</summary>
		public event EventHandler<EventArgs> SelectingText;

		#endregion

		#region Constructor

		public WidgetMouseTextSelector(TextSelectionProvider selection, WidgetTextRenderer textRenderer)
		{
			_selection = selection ?? throw new ArgumentNullException(nameof(selection));
			_textRenderer = textRenderer ?? throw new ArgumentNullException(nameof(textRenderer));
		}

		#endregion

		#region Properties

		/// <summary>True while the button that began a selection on the text is held.</summary>
		public bool IsDragSelecting { get; private set; }

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetMouseTextSelector other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
		}

		protected override void OnComponentActivated()
		{
			Widget.AfterFrameInput += OnAfterFrameInput;
		}

		protected override void OnComponentDeactivated()
		{
			Widget.AfterFrameInput -= OnAfterFrameInput;
			IsDragSelecting = false;
		}

		private void OnAfterFrameInput(object sender, EventArgs e)
		{
			IInputButton button = Widget.GlobalDefaultInteractionButton;
			// Without a button or a root to read the mouse from, any drag in progress ends.
			if (button == null || Root == null)
			{
				IsDragSelecting = false;
				return;
			}

			// A press is a frame where the button is down but was not down before, so holding it
			// does not restart the selection.
			if (button.IsDown && !button.WasDown)
			{
				// Presses outside the widget are ignored and do not start a drag.
				if (!Widget.ScreenRect.Contains(Root.UIMouseLocation))
					return;

				int? index = GetIndexUnderMouse();
				if (index == null)
					return;

				Keyboard keyboard = App.Keyboard;
				bool extend = keyboard != null && keyboard.ViShift.IsDown;
				_selection.MoveCaret(index.Value, extend);
				IsDragSelecting = true;
			}
			else if (IsDragSelecting)
			{
				// Releasing the button ends the drag without moving the caret on that frame.
				if (!button.IsDown)
				{
					IsDragSelecting = false;
					return;
				}

				int? index = GetIndexUnderMouse();
				// Passing true keeps the anchor where the press put it, so the selection runs from
				// there to the mouse.
				if (index != null)
					_selection.MoveCaret(index.Value, true);
				SelectingText?.Invoke(this, EventArgs.Empty);
			}
		}

		private int? GetIndexUnderMouse()
		{
			// Empty text maps every point to index 0, so no renderer lookup is needed.
			if (_selection.Text.Length == 0)
				return 0;
			// Here null is returned, and the caller then leaves the caret where it is.
			if (!_textRenderer.IsActive || _textRenderer.XmlFormatting)
				return null;

			CaretLocation? loc = _textRenderer.GetBestCaretLocation(Root.UIMouseLocation);
			return loc == null ? (int?)null : TextSelectionProvider.ToIndex(loc.Value);
		}

		#endregion
	}
}
