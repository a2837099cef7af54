using System;

namespace Halfling.Gui.Components.Focus
{
	/// <summary>
	/// Keeps track of the focused widget on the UI.  Focused widgets are those which have received
	/// keyboard input.
	/// </summary>
	public partial class FocusedWidgetManager
	{
		/// <summary>
		/// Raised when the focused widget changes.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<Widget>> FocusedWidgetChanged;

		/// <summary>
		/// The currently focused widget.
		/// </summary>
		public Widget FocusedWidget
		{
			get
			{
				return p_focusedWidget;
			}
			private set
			{
				if (value != p_focusedWidget)
				{
					var oldFocusedWidget = p_focusedWidget;

					p_focusedWidget = value;

					var focusedWidgetChanged = FocusedWidgetChanged;
					if (focusedWidgetChanged != null)
						focusedWidgetChanged(this, new ValueChangedEventArgs<Widget>(oldFocusedWidget, this.FocusedWidget));
				}
			}
		}

		/// <summary>
		/// Gives focus to a widget that wants to receive it.
		/// 
		/// Returns true if focus was granted, false otherwise.
		/// </summary>
		public bool RequestFocus(Widget widget)
		{
			if (widget == null) throw new ArgumentNullException("widget");

			FocusedWidget = widget;

			return true;
		}

		/// <summary>
		/// Called when a widget is about to release the focus it has on its own volition in
		/// a callback handler, like that of the "could disable input" event for example.
		/// </summary>
		public void RelinquishFocus()
		{
			FocusedWidget = null;
		}
	}
}
