using System;
using System.Collections.Generic;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Menus;
using Halfling.Input;

namespace Halfling.Gui.Components.Focus
{
	/// <summary>
	/// Gives a menu widget (a menu category) the focus of a <see cref="FocusedWidgetManager"/>: the menu is open while
	/// it has the focus. Clicks of <see cref="Widget.GlobalDefaultInteractionButton"/> inside or outside the widget,
	/// the mouse entering or leaving it, a toggle trigger (the category's button) and clicks on the menu's items
	/// open and close it. With chained widget checking, a click inside the menu's items (or their own open menus)
	/// counts as a click inside the widget.
	/// </summary>
	public class WidgetMenuFocusController : WidgetComponent, IFocusStateProvider
	{
		#region Fields

		private const int MaxChainDepth = 16;

		private readonly FocusedWidgetManager _manager;
		private readonly IEnumerable<Widget> _menuItems;
		private readonly List<IClickableMenuItem> _subscribedItems = new List<IClickableMenuItem>();
		private ITrigger p_toggleTrigger;
		private bool _isFocused;

		#endregion

		#region Events

		/// <summary>Raised when the widget gets the focus (the menu opens).</summary>
		public event EventHandler<EventArgs> Focused;

		/// <summary>Raised when the widget loses the focus (the menu closes).</summary>
		public event EventHandler<EventArgs> Defocused;

		/// <summary>Raised when a clickable item of the menu was clicked; the menu closes before.</summary>
		public event EventHandler<EventArgs> MenuItemClicked;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a focus controller.
		/// </summary>
		/// <param name="manager">The manager that holds which widget has the focus.</param>
		/// <param name="menuItems">The items of the menu (e.g. the children of the menu box), or null.</param>
		public WidgetMenuFocusController(FocusedWidgetManager manager, IEnumerable<Widget> menuItems)
		{
			_manager = manager ?? throw new ArgumentNullException(nameof(manager));
			_menuItems = menuItems;
			_manager.FocusedWidgetChanged += OnFocusedWidgetChanged;
		}

		#endregion

		#region Properties

		/// <summary>Gets whether the widget has the focus.</summary>
		public bool IsFocused => _isFocused;

		/// <summary>Gets or sets a trigger (such as a button's click) that opens the menu when closed and closes it when open.</summary>
		public ITrigger ToggleTrigger
		{
			get { return p_toggleTrigger; }
			set
			{
				if (value == p_toggleTrigger)
					return;
				if (p_toggleTrigger != null)
					p_toggleTrigger.Triggered -= OnToggleTriggered;
				p_toggleTrigger = value;
				if (p_toggleTrigger != null)
					p_toggleTrigger.Triggered += OnToggleTriggered;
			}
		}

		/// <summary>Gets or sets whether a click inside the widget gives it the focus.</summary>
		public bool EnableClickInsideToFocus { get; set; }

		/// <summary>Gets or sets whether a click inside the widget takes the focus away when it has it.</summary>
		public bool EnableClickInsideToDefocus { get; set; }

		/// <summary>Gets or sets whether a click outside the widget takes the focus away.</summary>
		public bool EnableClickOutsideToDefocus { get; set; }

		/// <summary>Gets or sets whether the mouse entering the widget gives it the focus.</summary>
		public bool EnableMouseEnterToFocus { get; set; }

		/// <summary>Gets or sets whether the mouse leaving the widget takes the focus away.</summary>
		public bool EnableMouseLeaveToDefocus { get; set; }

		/// <summary>Gets or sets whether clicks inside the menu's items (and their chained widgets) count as inside.</summary>
		public bool EnableChainedWidgetChecking { get; set; }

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

		public void CopySettingsFrom(WidgetMenuFocusController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			EnableClickInsideToFocus = other.EnableClickInsideToFocus;
			EnableClickInsideToDefocus = other.EnableClickInsideToDefocus;
			EnableClickOutsideToDefocus = other.EnableClickOutsideToDefocus;
			EnableMouseEnterToFocus = other.EnableMouseEnterToFocus;
			EnableMouseLeaveToDefocus = other.EnableMouseLeaveToDefocus;
			EnableChainedWidgetChecking = other.EnableChainedWidgetChecking;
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

		protected internal override bool OnMouseEntered()
		{
			if (EnableMouseEnterToFocus && !_isFocused)
				RequestFocus();
			return false;
		}

		protected internal override void OnMouseLeft()
		{
			if (EnableMouseLeaveToDefocus && _isFocused && !IsInsideChain(Root?.UIMouseLocation))
				RelinquishFocus();
		}

		/// <summary>The menu's items are chained to the widget: input in them belongs to the menu.</summary>
		protected internal override IEnumerable<Widget> GetChainedWidgets()
		{
			if (_menuItems != null)
				foreach (Widget item in _menuItems)
					yield return item;
		}

		private void OnBeforeFrameInput(object sender, EventArgs e)
		{
			IInputButton button = Widget.GlobalDefaultInteractionButton;
			if (button == null || !button.IsDown || button.WasDown || Root == null)
				return;

			bool inside = IsInsideChain(Root.UIMouseLocation);
			if (inside)
			{
				if (_isFocused)
				{
					if (EnableClickInsideToDefocus && Widget.ScreenRect.Contains(Root.UIMouseLocation))
						RelinquishFocus();
				}
				else if (EnableClickInsideToFocus)
					RequestFocus();
			}
			else if (_isFocused && EnableClickOutsideToDefocus)
				RelinquishFocus();
		}

		private bool IsInsideChain(Vector2D? point)
		{
			if (point == null || Widget == null)
				return false;
			if (Widget.ScreenRect.Contains(point.Value))
				return true;
			if (!EnableChainedWidgetChecking || !_isFocused)
				return false;
			foreach (Widget chained in GetChainedWidgets())
				if (IsInside(chained, point.Value, 0))
					return true;
			return false;
		}

		private static bool IsInside(Widget widget, Vector2D point, int depth)
		{
			if (widget == null || depth > MaxChainDepth || !widget.IsActive)
				return false;
			if (widget.ScreenRect.Contains(point))
				return true;
			foreach (WidgetComponent component in widget.Components)
			{
				if (!component.IsActive)
					continue;
				foreach (Widget chained in component.GetChainedWidgets())
					if (IsInside(chained, point, depth + 1))
						return true;
			}
			return false;
		}

		private void OnToggleTriggered(object sender, EventArgs e)
		{
			if (_isFocused)
				RelinquishFocus();
			else
				RequestFocus();
		}

		private void OnFocusedWidgetChanged(object sender, ValueChangedEventArgs<Widget> e)
		{
			bool focused = Widget != null && e.NewValue == Widget;
			if (focused == _isFocused)
				return;

			_isFocused = focused;
			if (focused)
			{
				SubscribeToItems();
				Focused?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				UnsubscribeFromItems();
				Defocused?.Invoke(this, EventArgs.Empty);
			}
		}

		private void SubscribeToItems()
		{
			if (_menuItems == null)
				return;
			foreach (Widget item in _menuItems)
			{
				if (item is IClickableMenuItem clickable)
				{
					clickable.MenuItemClicked += OnMenuItemClicked;
					_subscribedItems.Add(clickable);
				}
			}
		}

		private void UnsubscribeFromItems()
		{
			foreach (IClickableMenuItem clickable in _subscribedItems)
				clickable.MenuItemClicked -= OnMenuItemClicked;
			_subscribedItems.Clear();
		}

		private void OnMenuItemClicked(object sender, EventArgs e)
		{
			RelinquishFocus();
			MenuItemClicked?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
