using System;
using System.Collections.Generic;
using Halfling.Gui.Components.Input;
using Halfling.Input;

namespace Halfling.Gui
{
	// Secondary clicks: a widget can react to a click (press and release on the widget) of another mouse button,
	// e.g. a right click opening a context menu.
	public partial class Widget
	{
		#region Fields

		private Dictionary<MouseButton, EventHandler<InputButtonEventArgs>> _altClicks;

		#endregion

		#region Methods

		/// <summary>
		/// Calls <paramref name="onClick"/> (sender: this widget) when <paramref name="button"/> is pressed and released
		/// on this widget. Configuring a button again replaces its handler; a null handler removes it.
		/// </summary>
		public void ConfigureAltClick(MouseButton button, EventHandler<EventArgs> onClick)
		{
			Mouse mouse = App.Mouse;
			if (mouse == null) throw new InvalidOperationException("There is no mouse to configure an alternate click with.");
			IInputButton inputButton = mouse[button];

			EventHandler<InputButtonEventArgs> previous;
			if (_altClicks != null && _altClicks.TryGetValue(button, out previous))
			{
				UnregisterMouseButtonReleased(inputButton, previous);
				_altClicks.Remove(button);
			}

			if (onClick != null)
			{
				EventHandler<InputButtonEventArgs> handler = (sender, args) => onClick(sender, args);
				if (_altClicks == null) _altClicks = new Dictionary<MouseButton, EventHandler<InputButtonEventArgs>>();
				_altClicks.Add(button, handler);
				RegisterMouseButtonReleased(inputButton, handler);
			}
		}

		#endregion
	}
}
