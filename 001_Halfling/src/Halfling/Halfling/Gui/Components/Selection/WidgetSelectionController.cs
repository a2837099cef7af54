using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
    /// <summary>
    ///     A widget component that helps manage the selection of a widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetSelectionController : WidgetComponent
    {
        /// <summary>
        ///     Represents the method that is called when this widget selection component has selected the widget.
        /// </summary>
        /// <returns>
        ///     An EventHandler for this WidgetSelectionController's Selected event. This EventHandler will be triggered when
        ///     the widget has been selected.
        /// </returns>
        public event EventHandler<EventArgs> Selected;

        /// <summary>
        ///     Represents the method that is called when this widget selection component has deselected the widget.
        /// </summary>
        /// <returns>
        ///     An EventHandler for this WidgetSelectionController's Deselected event. This EventHandler will be triggered when
        ///     the widget has been deselected.
        /// </returns>
        public event EventHandler<EventArgs> Deselected;

        /// <summary>
        ///     Represents the method that is called when this widget selection component has selected OR
        ///     deselected the widget. This event is invoked when either Selected or Deselected is invoked.
        /// </summary>
        /// <returns>
        ///     An EventHandler for this WidgetSelectionController's SelectionChanged event. This EventHandler will be
        ///     triggered whenever the widget has been selected or deselected.
        /// </returns>
        public event EventHandler<EventArgs> SelectionChanged
        {
            add
            {
                Selected += value;
                Deselected += value;
            }
            remove
            {
                Selected -= value;
                Deselected -= value;
            }
        }

        /// <summary>
        ///     True if the component's widget has been selected.
        ///     Attempting to set this property has no effect.
        /// </summary>
        [Serialize(Optional = true)]
        public bool IsSelected
        {
            get => p_isSelected;
            private set
            {
                if (value != p_isSelected)
                {
                    p_isSelected = value;
                    if (value)
                        Selected?.Invoke(this, EventArgs.Empty);
                    else
                        Deselected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///     The SelectionManager that manages this component's widget (and other stuff). May be null.
        /// </summary>
        public ISelectionManager SelectionManager
        {
            get => p_selectionManager;
            set
            {
                if (value == p_selectionManager) return;

                if (p_selectionManager != null)
                {
                    WeakEventHandler.Unsubscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetSelected),
                        OnManagerSelectedOrDeselectedWidget);
                    WeakEventHandler.Unsubscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetDeselected),
                        OnManagerSelectedOrDeselectedWidget);
                }

                p_selectionManager = value;

                if (p_selectionManager != null)
                {
                    WeakEventHandler.Subscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetSelected),
                        OnManagerSelectedOrDeselectedWidget);
                    WeakEventHandler.Subscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetDeselected),
                        OnManagerSelectedOrDeselectedWidget);

                    if (Widget != null)
                        IsSelected = p_selectionManager.IsWidgetSelected(Widget);
                    else
                        IsSelected = false;
                }
                else
                {
                    IsSelected = false;
                }
            }
        }

        /// <summary>
        ///     Copies all settings from the other component. The selection manager and widget will NOT be copied.
        /// </summary>
        /// <param name="other">The component to copy from. Not null.</param>
        public void CopySettingsFrom(WidgetSelectionController other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            DeselectWhenDeactivated = other.DeselectWhenDeactivated;
        }

        /// <summary>
        ///     Attempts to select the widget attached to this component. Whether or not the request succeeds depends on the
        ///     selection manager.
        /// </summary>
        /// <returns>True if the request to select succeeds, or if the widget is already selected (and a widget is attached).</returns>
        public bool AttemptToSelect()
        {
            if (SelectionManager != null)
            {
                if (Widget != null) return SelectionManager.AttemptToSelect(Widget);
                return false;
            }

            IsSelected = true;
            return true;
        }

        /// <summary>
        ///     Attempts to deselect the widget attached to this component. Whether or not the request succeeds depends on the
        ///     selection manager.
        /// </summary>
        /// <returns>True if the request to deselect succeeds, or if the widget is not selected (and a widget is attached).</returns>
        public bool AttemptToDeselect()
        {
            if (SelectionManager != null)
            {
                if (Widget == null) return true;
                return SelectionManager.AttemptToDeselect(Widget);
            }

            IsSelected = false;
            return true;
        }

        /// <inheritdoc />
        protected override void OnComponentAttached(Widget widget)
        {
            if (SelectionManager != null) IsSelected = SelectionManager.IsWidgetSelected(widget);

            widget.Deactivated += OnWidgetDeactivated;
            widget.InputDeactivated += OnWidgetDeactivated;
        }

        /// <inheritdoc />
        protected override void OnComponentDetached(Widget widget)
        {
            if (SelectionManager != null) IsSelected = false;

            widget.Deactivated -= OnWidgetDeactivated;
            widget.InputDeactivated -= OnWidgetDeactivated;
        }

        private void OnManagerSelectedOrDeselectedWidget(object sender, WidgetEventArgs e)
        {
            if (Widget != null && e.Widget == Widget) IsSelected = SelectionManager.IsWidgetSelected(Widget);
        }

        private void OnWidgetDeactivated(object sender, EventArgs e)
        {
            if (SelfActive && DeselectWhenDeactivated)
            {
                if (SelectionManager != null)
                    SelectionManager.DeselectWidget(Widget);
                else
                    IsSelected = false;
            }
        }
    }
}
