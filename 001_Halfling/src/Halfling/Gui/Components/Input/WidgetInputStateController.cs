using System;
using Halfling.Events;
using Halfling.Input;

namespace Halfling.Gui.Components.Input
{
	/// <summary>
	/// Tracks the input state of its widget: disabled (component off), inactive (widget takes no input), normal,
	/// highlighted (mouse over), pressed (a mouse button went down on it and is held while over it) or hotkey-pressed.
	/// </summary>
	public class WidgetInputStateController : WidgetComponent, IInputStateProvider
	{
		#region Fields

		private InputState p_inputState = InputState.Inactive;
		private MouseButton[] p_mouseButtons = new MouseButton[] { MouseButton.Left };
		private bool _isMouseOver;
		private bool _isPressedByMouse;
		private bool _isHotkeyDown;
		private bool _isHotkeyPressRead; // the hotkey went down in the frame the widget began to take input
		private bool _isSubscribed;

		#endregion

		#region Events

		public event EventHandler<ValueChangedEventArgs<InputState>> InputStateChanged;

		#endregion

		#region Properties

		/// <summary>The current input state.</summary>
		public InputState InputState
		{
			get { return p_inputState; }
			private set
			{
				if (value != p_inputState)
				{
					InputState old = p_inputState;
					p_inputState = value;
					InputStateChanged?.Invoke(this, new ValueChangedEventArgs<InputState>(old, value));
				}
			}
		}

		/// <summary>A button that presses the widget like a click (null: none).</summary>
		public IInputButton Hotkey { get; set; }

		/// <summary>A second button that presses the widget (null: none).</summary>
		public IInputButton SecondaryHotkey { get; set; }

		/// <summary>The mouse buttons that press the widget.</summary>
		public MouseButton[] MouseButtons
		{
			get { return p_mouseButtons; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				p_mouseButtons = value;
			}
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetInputStateController other)
		{
			if (other == null) throw new ArgumentNullException("other");
			base.CopySettingsFrom(other);
			Hotkey = other.Hotkey;
			SecondaryHotkey = other.SecondaryHotkey;
			MouseButtons = (MouseButton[])other.MouseButtons.Clone();
		}

		/// <summary>Recomputes <see cref="InputState"/> from the widget's status, the mouse and the hotkeys.</summary>
		protected void RefreshInputState()
		{
			Widget widget = Widget;
			bool inputActive = widget != null && widget.IsInputActive;

			if (!IsActive)
			{
				InputState = inputActive ? InputState.Disabled : InputState.InactiveDisabled;
			}
			else if (!inputActive)
			{
				InputState = InputState.Inactive;
			}
			else if (_isPressedByMouse && _isMouseOver)
			{
				InputState = InputState.Pressed;
			}
			else if (_isHotkeyDown)
			{
				InputState = InputState.HotkeyPressed;
			}
			else if (_isMouseOver)
			{
				InputState = InputState.Highlighted;
			}
			else
			{
				InputState = InputState.Normal;
			}
		}

		private bool AnyMouseButton(Func<MouseButton, bool> test)
		{
			foreach (MouseButton b in p_mouseButtons)
			{
				if (test(b)) return true;
			}
			return false;
		}

		private void PollMouse()
		{
			Mouse mouse = App.Mouse;
			if (mouse == null) return;

			if (_isMouseOver && AnyMouseButton(b => mouse.ButtonIsDown(b) && !mouse.ButtonWasDown(b)))
			{
				_isPressedByMouse = true;
			}
			else if (_isPressedByMouse && !AnyMouseButton(b => mouse.ButtonIsDown(b)))
			{
				_isPressedByMouse = false;
			}
		}

		private void PollHotkeys()
		{
			// a hotkey presses the widget when it goes down while the widget takes input (not when it is still held
			// from before, nor in the frame the widget began to take input: that press was read by what opened it), and
			// holds it while it stays down
			if (_isHotkeyDown)
				_isHotkeyDown = (Hotkey != null && Hotkey.IsDown) || (SecondaryHotkey != null && SecondaryHotkey.IsDown);
			else
				_isHotkeyDown = !_isHotkeyPressRead && HotkeyWentDown();
			_isHotkeyPressRead = false;
		}

		private bool HotkeyWentDown()
		{
			return (Hotkey != null && Hotkey.IsDown && !Hotkey.WasDown) || (SecondaryHotkey != null && SecondaryHotkey.IsDown && !SecondaryHotkey.WasDown);
		}

		#endregion

		#region Component events

		protected override void OnComponentAttached(Widget widget)
		{
			widget.InputActivated += OnWidgetStatusChanged;
			widget.InputDeactivated += OnWidgetStatusChanged;
			widget.BeforeFrameInput += OnWidgetBeforeFrameInput;
			_isSubscribed = true;
			RefreshInputState();
		}

		protected override void OnComponentDetaching(Widget widget)
		{
			if (_isSubscribed)
			{
				widget.InputActivated -= OnWidgetStatusChanged;
				widget.InputDeactivated -= OnWidgetStatusChanged;
				widget.BeforeFrameInput -= OnWidgetBeforeFrameInput;
				_isSubscribed = false;
			}
		}

		protected override void OnComponentActivated()
		{
			RefreshInputState();
		}

		protected override void OnComponentDeactivated()
		{
			_isPressedByMouse = false;
			_isHotkeyDown = false;
			RefreshInputState();
		}

		protected internal override bool OnMouseEntered()
		{
			_isMouseOver = true;
			PollMouse();
			RefreshInputState();
			return false;
		}

		protected internal override bool OnMouseStayed()
		{
			_isMouseOver = true;
			PollMouse();
			RefreshInputState();
			return false;
		}

		protected internal override void OnMouseLeft()
		{
			_isMouseOver = false;
			RefreshInputState();
		}

		private void OnWidgetStatusChanged(object sender, EventArgs e)
		{
			if (!Widget.IsInputActive)
			{
				_isPressedByMouse = false;
				_isHotkeyDown = false;
			}
			else
				_isHotkeyPressRead = HotkeyWentDown();
			RefreshInputState();
		}

		private void OnWidgetBeforeFrameInput(object sender, EventArgs e)
		{
			if (!IsActive || !Widget.IsInputActive) return;

			// a mouse press ends when the button goes up, wherever the mouse is
			if (_isPressedByMouse && !_isMouseOver) PollMouse();
			PollHotkeys();
			RefreshInputState();
		}

		#endregion
	}
}
