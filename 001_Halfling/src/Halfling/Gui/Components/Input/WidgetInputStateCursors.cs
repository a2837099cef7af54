using System;
using Halfling.Windows;

namespace Halfling.Gui.Components.Input
{
	/// <summary>
	/// Shows a mouse cursor of its own while the widget is highlighted or pressed (the director puts back the
	/// default cursor every frame, so the cursor is set again each frame).
	/// </summary>
	public class WidgetInputStateCursors : WidgetComponent
	{
		#region Fields

		private readonly IInputStateProvider _inputStateProvider;

		#endregion

		#region Constructor

		public WidgetInputStateCursors(IInputStateProvider inputStateProvider)
		{
			_inputStateProvider = inputStateProvider ?? throw new ArgumentNullException(nameof(inputStateProvider));
		}

		#endregion

		#region Properties

		/// <summary>The cursor while the mouse is over the widget, or null for no change.</summary>
		public Cursor HighlightedCursor { get; set; }

		/// <summary>The cursor while the widget is pressed, or null for no change.</summary>
		public Cursor PressedCursor { get; set; }

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetInputStateCursors other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			HighlightedCursor = other.HighlightedCursor;
			PressedCursor = other.PressedCursor;
		}

		protected override void OnComponentActivated()
		{
			Widget.AfterFrameInput += OnAfterFrameInput;
		}

		protected override void OnComponentDeactivated()
		{
			Widget.AfterFrameInput -= OnAfterFrameInput;
		}

		private void OnAfterFrameInput(object sender, EventArgs e)
		{
			Cursor cursor;
			switch (_inputStateProvider.InputState)
			{
				case InputState.Highlighted:
					cursor = HighlightedCursor;
					break;
				case InputState.Pressed:
					cursor = PressedCursor;
					break;
				default:
					cursor = null;
					break;
			}

			if (cursor != null && App.Window != null)
				App.Window.Cursors.CurrentCursor = cursor;
		}

		#endregion
	}
}
