/*
 * Tracks one focused widget and raises FocusedWidgetChanged with the old and new widget only when
 * the value actually changes.
 */
using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Focus
{
	public partial class FocusedWidgetManager
	{
		public event EventHandler<ValueChangedEventArgs<Widget>> FocusedWidgetChanged;

		public Widget FocusedWidget
		{
			get => p_focusedWidget;
			private set
			{
				if (value != p_focusedWidget)
				{
					var oldValue = p_focusedWidget;
					p_focusedWidget = value;
					FocusedWidgetChanged?.Invoke(this, new ValueChangedEventArgs<Widget>(oldValue, this.FocusedWidget));
				}
			}
		}

		public bool RequestFocus(Widget widget)
		{
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));

			FocusedWidget = widget;

			// Always reports success, and requesting focus for the already focused widget raises
			// no event.
			return true;
		}

		public void RelinquishFocus()
			=> FocusedWidget = null;
	}
}
