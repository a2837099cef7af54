using System;
using System.Collections.Generic;
using Halfling.Gui.Components.Input;
using Halfling.Input;

namespace Halfling.Gui
{
	// Mouse button callbacks of a widget: a press counts when the button goes down while the mouse is over the widget
	// (and nothing inside the widget took the mouse); a release counts when it goes up again over the widget.
	public partial class Widget
	{
		#region Nested types

		private sealed class MouseButtonRegistration
		{
			public EventHandler<InputButtonEventArgs> Pressed;
			public EventHandler<InputButtonEventArgs> Released;
			public bool Initialized;
			public bool WasDown;
			public bool PressedOnWidget;
		}

		#endregion

		#region Fields

		private Dictionary<IInputButton, MouseButtonRegistration> _mouseButtons;
		private readonly List<KeyValuePair<IInputButton, MouseButtonRegistration>> _mouseButtonsCopy = new List<KeyValuePair<IInputButton, MouseButtonRegistration>>();

		#endregion

		#region Static

		private static IInputButton p_globalDefaultInteractionButton;

		/// <summary>
		/// The button that interacts with widgets by default (dragging, raising windows...); set by the application, else
		/// the left button of the current mouse.
		/// </summary>
		public static IInputButton GlobalDefaultInteractionButton
		{
			get { return p_globalDefaultInteractionButton ?? App.Mouse?.LeftButton; }
			set { p_globalDefaultInteractionButton = value; }
		}

		#endregion

		#region Events

		/// <summary>Raised when any registered mouse button is pressed on the widget.</summary>
		public event EventHandler<EventArgs> MousePressed;

		/// <summary>Raised when any registered mouse button is released on the widget after being pressed on it.</summary>
		public event EventHandler<EventArgs> MouseReleased;

		#endregion

		#region Methods

		/// <summary>Calls <paramref name="callback"/> (sender: the widget) when <paramref name="button"/> is pressed on this widget.</summary>
		public void RegisterMouseButtonPressed(IInputButton button, EventHandler<InputButtonEventArgs> callback)
		{
			if (button == null) throw new ArgumentNullException("button");
			if (callback == null) throw new ArgumentNullException("callback");
			GetRegistration(button).Pressed += callback;
		}

		public void UnregisterMouseButtonPressed(IInputButton button, EventHandler<InputButtonEventArgs> callback)
		{
			if (button == null) throw new ArgumentNullException("button");
			MouseButtonRegistration reg;
			if (_mouseButtons != null && _mouseButtons.TryGetValue(button, out reg))
			{
				reg.Pressed -= callback;
				RemoveIfUnused(button, reg);
			}
		}

		/// <summary>Calls <paramref name="callback"/> (sender: the widget) when <paramref name="button"/> is released on this widget after being pressed on it.</summary>
		public void RegisterMouseButtonReleased(IInputButton button, EventHandler<InputButtonEventArgs> callback)
		{
			if (button == null) throw new ArgumentNullException("button");
			if (callback == null) throw new ArgumentNullException("callback");
			GetRegistration(button).Released += callback;
		}

		public void UnregisterMouseButtonReleased(IInputButton button, EventHandler<InputButtonEventArgs> callback)
		{
			if (button == null) throw new ArgumentNullException("button");
			MouseButtonRegistration reg;
			if (_mouseButtons != null && _mouseButtons.TryGetValue(button, out reg))
			{
				reg.Released -= callback;
				RemoveIfUnused(button, reg);
			}
		}

		private MouseButtonRegistration GetRegistration(IInputButton button)
		{
			if (_mouseButtons == null) _mouseButtons = new Dictionary<IInputButton, MouseButtonRegistration>();
			MouseButtonRegistration reg;
			if (!_mouseButtons.TryGetValue(button, out reg))
			{
				reg = new MouseButtonRegistration();
				_mouseButtons.Add(button, reg);
			}
			return reg;
		}

		private void RemoveIfUnused(IInputButton button, MouseButtonRegistration reg)
		{
			if (reg.Pressed == null && reg.Released == null) _mouseButtons.Remove(button);
		}

		partial void ProcessMouseButtonsPartial(bool takenByContent)
		{
			if (_mouseButtons == null || _mouseButtons.Count == 0) return;

			_mouseButtonsCopy.AddRange(_mouseButtons);
			try
			{
				foreach (KeyValuePair<IInputButton, MouseButtonRegistration> pair in _mouseButtonsCopy)
				{
					MouseButtonRegistration reg = pair.Value;
					bool isDown = pair.Key.IsDown;

					if (!reg.Initialized)
					{
						// the mouse just came over the widget: a button already held doesn't count as pressed here
						reg.Initialized = true;
						reg.WasDown = isDown;
						continue;
					}

					if (isDown && !reg.WasDown)
					{
						reg.PressedOnWidget = !takenByContent;
						if (reg.PressedOnWidget)
						{
							reg.Pressed?.Invoke(this, new InputButtonEventArgs(pair.Key));
							MousePressed?.Invoke(this, EventArgs.Empty);
						}
					}
					else if (!isDown && reg.WasDown)
					{
						if (reg.PressedOnWidget && !takenByContent)
						{
							reg.Released?.Invoke(this, new InputButtonEventArgs(pair.Key));
							MouseReleased?.Invoke(this, EventArgs.Empty);
						}
						reg.PressedOnWidget = false;
					}

					reg.WasDown = isDown;
				}
			}
			finally
			{
				_mouseButtonsCopy.Clear();
			}
		}

		partial void ForgetMouseButtonsPartial()
		{
			if (_mouseButtons == null) return;
			foreach (MouseButtonRegistration reg in _mouseButtons.Values)
			{
				reg.Initialized = false;
				reg.PressedOnWidget = false;
			}
		}

		#endregion
	}
}
