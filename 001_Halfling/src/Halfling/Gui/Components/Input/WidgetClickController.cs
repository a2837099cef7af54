using System;
using System.Diagnostics;
using Halfling.Events;

namespace Halfling.Gui.Components.Input
{
	/// <summary>
	/// Turns the input states of an <see cref="IInputStateProvider"/> into clicks: a mouse press released over the widget
	/// (or, with <see cref="ClickMode.OnPress"/>, the press itself), a hotkey press, repeated clicks while held when
	/// <see cref="Holdable"/>, and double clicks.
	/// </summary>
	public class WidgetClickController : WidgetComponent, ITrigger
	{
		#region Nested types

		/// <summary>
		/// Something that can stop a click from counting (e.g. because another widget took the same press).
		/// </summary>
		public interface ISimultaneousClickPreventer
		{
			/// <summary>True if the click of this controller should be dropped.</summary>
			bool PreventClick(WidgetClickController controller);
		}

		#endregion

		#region Fields

		private static readonly Stopwatch s_clock = Stopwatch.StartNew();

		private readonly IInputStateProvider _inputStateProvider;
		private double _lastClickTime = double.NegativeInfinity;
		private double _nextRepeatTime;
		private bool _isHolding;

		#endregion

		#region Events

		public event EventHandler<EventArgs> Clicked;
		public event EventHandler<EventArgs> DoubleClicked;

		/// <summary>A click triggers (audio, triggers and the like listen to clicks through this).</summary>
		event EventHandler<EventArgs> ITrigger.Triggered
		{
			add { Clicked += value; }
			remove { Clicked -= value; }
		}

		#endregion

		#region Constructor

		public WidgetClickController(IInputStateProvider inputStateProvider)
		{
			if (inputStateProvider == null) throw new ArgumentNullException("inputStateProvider");
			_inputStateProvider = inputStateProvider;
			_inputStateProvider.InputStateChanged += OnInputStateChanged;
			ClickMode = ClickMode.OnRelease;
			HotkeyMode = ClickMode.OnPress;
			HoldInitialRepeatInterval = 0.3f;
			HoldRepeatInterval = 0.05f;
			DoubleClickMaxInterval = 0.5f;
		}

		#endregion

		#region Properties

		/// <summary>Whether a mouse click counts when the button goes down or when it comes up over the widget.</summary>
		public ClickMode ClickMode { get; set; }

		/// <summary>Whether a hotkey click counts when the key goes down or when it comes up.</summary>
		public ClickMode HotkeyMode { get; set; }

		/// <summary>If true, holding the widget pressed repeats the click.</summary>
		public bool Holdable { get; set; }

		/// <summary>Seconds from the press to the first repeated click.</summary>
		public float HoldInitialRepeatInterval { get; set; }

		/// <summary>Seconds between repeated clicks after the first.</summary>
		public float HoldRepeatInterval { get; set; }

		/// <summary>Most seconds between two clicks that make a double click.</summary>
		public float DoubleClickMaxInterval { get; set; }

		/// <summary>Set when the widget was clicked; the owner clears it after reading it.</summary>
		public bool WasClicked { get; set; }

		/// <summary>Set when the widget was double clicked; cleared with the next single click.</summary>
		public bool WasDoubleClicked { get; private set; }

		/// <summary>Optional check that can drop a click.</summary>
		public ISimultaneousClickPreventer ClickPreventer { get; set; }

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetClickController other)
		{
			if (other == null) throw new ArgumentNullException("other");
			base.CopySettingsFrom(other);
			ClickMode = other.ClickMode;
			HotkeyMode = other.HotkeyMode;
			Holdable = other.Holdable;
			HoldInitialRepeatInterval = other.HoldInitialRepeatInterval;
			HoldRepeatInterval = other.HoldRepeatInterval;
			DoubleClickMaxInterval = other.DoubleClickMaxInterval;
		}

		/// <summary>Clicks the widget as if the user had (raises <see cref="Clicked"/>, and <see cref="DoubleClicked"/> when due).</summary>
		public void InvokeClicked()
		{
			if (ClickPreventer != null && ClickPreventer.PreventClick(this)) return;

			double now = s_clock.Elapsed.TotalSeconds;
			bool isDouble = now - _lastClickTime <= DoubleClickMaxInterval;
			_lastClickTime = isDouble ? double.NegativeInfinity : now;

			WasClicked = true;
			WasDoubleClicked = isDouble;
			Clicked?.Invoke(Widget, EventArgs.Empty);
			if (isDouble) DoubleClicked?.Invoke(Widget, EventArgs.Empty);
		}

		private void OnInputStateChanged(object sender, ValueChangedEventArgs<InputState> e)
		{
			if (!IsActive) return;

			InputState oldState = e.OldValue;
			InputState newState = e.NewValue;

			if (newState == InputState.Pressed)
			{
				StartHold();
				if (ClickMode == ClickMode.OnPress) InvokeClicked();
			}
			else if (newState == InputState.HotkeyPressed)
			{
				StartHold();
				if (HotkeyMode == ClickMode.OnPress) InvokeClicked();
			}
			else
			{
				_isHolding = false;

				// released over the widget: the mouse button went up while it was highlighted
				if (oldState == InputState.Pressed && newState == InputState.Highlighted && ClickMode == ClickMode.OnRelease)
				{
					InvokeClicked();
				}
				else if (oldState == InputState.HotkeyPressed && HotkeyMode == ClickMode.OnRelease
					&& (newState == InputState.Normal || newState == InputState.Highlighted))
				{
					InvokeClicked();
				}
			}
		}

		private void StartHold()
		{
			_isHolding = Holdable;
			_nextRepeatTime = s_clock.Elapsed.TotalSeconds + HoldInitialRepeatInterval;
		}

		private void OnWidgetBeforeFrameInput(object sender, EventArgs e)
		{
			if (!_isHolding || !IsActive) return;

			double now = s_clock.Elapsed.TotalSeconds;
			if (now >= _nextRepeatTime)
			{
				_nextRepeatTime = now + HoldRepeatInterval;
				_lastClickTime = double.NegativeInfinity;
				InvokeClicked();
				_lastClickTime = double.NegativeInfinity;
			}
		}

		protected override void OnComponentAttached(Widget widget)
		{
			widget.BeforeFrameInput += OnWidgetBeforeFrameInput;
		}

		protected override void OnComponentDetaching(Widget widget)
		{
			widget.BeforeFrameInput -= OnWidgetBeforeFrameInput;
			_isHolding = false;
		}

		#endregion
	}
}
