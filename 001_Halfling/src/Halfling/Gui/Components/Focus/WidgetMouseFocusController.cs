using System;
using Halfling.Input;

namespace Halfling.Gui.Components.Focus
{
	/// <summary>
	/// Gives a widget the focus of a <see cref="FocusedWidgetManager"/> when <see cref="Widget.GlobalDefaultInteractionButton"/>
	/// is pressed inside it, and takes the focus away when it is pressed outside (each as enabled).
	/// </summary>
	public class WidgetMouseFocusController : WidgetComponent, IFocusStateProvider
	{
		#region Fields

		private readonly FocusedWidgetManager _manager;
		private bool _isFocused;

		#endregion

		#region Events

		public event EventHandler<EventArgs> Focused;
		public event EventHandler<EventArgs> Defocused;

		#endregion

		#region Constructor

		public WidgetMouseFocusController(FocusedWidgetManager manager)
		{
			_manager = manager ?? throw new ArgumentNullException(nameof(manager));
			_manager.FocusedWidgetChanged += OnFocusedWidgetChanged;
		}

		#endregion

		#region Properties

		public bool IsFocused => _isFocused;

		/// <summary>Gets or sets whether a click inside the widget gives it the focus.</summary>
		public bool EnableClickInsideToFocus { get; set; }

		/// <summary>Gets or sets whether a click outside the widget takes the focus away.</summary>
		public bool EnableClickOutsideToDefocus { get; set; }

		#endregion

		#region Methods

		/// <summary>Gives the widget the focus.</summary>
		public bool RequestFocus()
		{
			return Widget != null && _manager.RequestFocus(Widget);
		}

		/// <summary>Takes the focus away from the widget, if it has it.</summary>
		public void RelinquishFocus()
		{
			if (_isFocused)
				_manager.RelinquishFocus();
		}

		public void CopySettingsFrom(WidgetMouseFocusController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			EnableClickInsideToFocus = other.EnableClickInsideToFocus;
			EnableClickOutsideToDefocus = other.EnableClickOutsideToDefocus;
		}

		protected override void OnComponentActivated()
		{
			Widget.BeforeFrameInput += OnBeforeFrameInput;
		}

		protected override void OnComponentDeactivated()
		{
			Widget.BeforeFrameInput -= OnBeforeFrameInput;
			RelinquishFocus();
		}

		private void OnBeforeFrameInput(object sender, EventArgs e)
		{
			IInputButton button = Widget.GlobalDefaultInteractionButton;
			if (button == null || !button.IsDown || button.WasDown || Root == null)
				return;

			bool inside = Widget.ScreenRect.Contains(Root.UIMouseLocation);
			if (inside)
			{
				if (!_isFocused && EnableClickInsideToFocus)
					RequestFocus();
			}
			else if (_isFocused && EnableClickOutsideToDefocus)
				RelinquishFocus();
		}

		private void OnFocusedWidgetChanged(object sender, ValueChangedEventArgs<Widget> e)
		{
			bool focused = Widget != null && e.NewValue == Widget;
			if (focused == _isFocused)
				return;

			_isFocused = focused;
			if (focused)
				Focused?.Invoke(this, EventArgs.Empty);
			else
				Defocused?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
