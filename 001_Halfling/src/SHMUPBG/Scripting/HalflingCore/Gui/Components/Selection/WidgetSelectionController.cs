using System;
using Halfling.Serialization;
using Halfling.Events;

namespace Halfling.Gui.Components.Selection
{
    /// <summary>
    /// A component responsible for enabling selection on the widget it is attached to.
    /// Selection allows for content styling to change which is a good indication to the
    /// user for when things are being hovered over or selected.
    /// 
    /// Selection also helps with dragging and similar things. This particular
    /// component controls how and whether or not a widget is actually selected.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetSelectionController : WidgetComponent
    {
        /// <summary>
        /// Fired when selected
        /// </summary>
        public event EventHandler<System.EventArgs> Selected;

        /// <summary>
        /// Fired when deselected
        /// </summary>
        public event EventHandler<System.EventArgs> Deselected;

        /// <summary>
        /// Fired when either selected or deselected.
        /// </summary>
        public event EventHandler<System.EventArgs> SelectionChanged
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
        /// True if selected, false otherwise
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
                        Selected?.Invoke(this, System.EventArgs.Empty);
                    else
                        Deselected?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The selection manager which will track which selectable widget is selected
        /// </summary>
        public ISelectionManager SelectionManager
        {
            get => p_selectionManager;
            set
            {
                if (value != p_selectionManager)
                {
                    if (p_selectionManager != null)
                    {
                        WeakEventHandler.Unsubscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetSelected), OnManagerSelectedOrDeselectedWidget);
                        WeakEventHandler.Unsubscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetDeselected), OnManagerSelectedOrDeselectedWidget);
                    }
                    p_selectionManager = value;
                    if (p_selectionManager != null)
                    {
                        WeakEventHandler.Subscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetSelected), OnManagerSelectedOrDeselectedWidget);
                        WeakEventHandler.Subscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, nameof(ISelectionManager.WidgetDeselected), OnManagerSelectedOrDeselectedWidget);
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
        }

        /// <summary>
        /// Copies configurable settings from the other controller
        /// </summary>
        public void CopySettingsFrom(WidgetSelectionController other)
        {
            if (other == null) throw new ArgumentNullException("other");
            DeselectWhenDeactivated = other.DeselectWhenDeactivated;
        }

        /// <summary>
        /// Will attempt to select this widget. If a selection manager is attached,
        /// the manager itself will decide if selection can take place. Upon a successful
        /// selection, previous selections might be removed and a new widget
        /// will become selected. If no selection manager is attached, selection
        /// only return true.
        /// 
        /// Returns true if selection took place, false otherwise.
        /// </summary>
        public bool AttemptToSelect()
        {
            if (SelectionManager != null)
            {
                return Widget != null && SelectionManager.AttemptToSelect(Widget);
            }
            else
            {
                IsSelected = true;
                return true;
            }
        }

        /// <summary>
        /// Will attempt to deselect this widget. If the selection manager is attached,
        /// the selection manager itself will decide if deselection can take place.
        /// Upon a successful deselection, the widget will no longer be selected. If
        /// no selection manager is attached, deselection will always return true.
        /// 
        /// Returns true if a deselection took place, false otherwise.
        /// </summary>
        public bool AttemptToDeselect()
        {
            if(SelectionManager != null)
            {
                return Widget == null || SelectionManager.AttemptToDeselect(Widget);
            }
            else
            {
                IsSelected = false;
                return true;
            }
        }

        protected override void OnComponentAttached(Widget widget)
        {
            if (SelectionManager != null)
                IsSelected = SelectionManager.IsWidgetSelected(widget);
            widget.Deactivated += OnWidgetDeactivated;
            widget.InputDeactivated += OnWidgetDeactivated;
        }

        protected override void OnComponentDetached(Widget widget)
        {
            if (SelectionManager != null)
                IsSelected = false;
            widget.Deactivated -= OnWidgetDeactivated;
            widget.InputDeactivated -= OnWidgetDeactivated;
        }

        private void OnManagerSelectedOrDeselectedWidget(object sender, WidgetEventArgs e)
        {
            if (Widget != null && e.Widget == Widget)
                IsSelected = SelectionManager.IsWidgetSelected(Widget);
        }

        private void OnWidgetDeactivated(object sender, System.EventArgs e)
        {
            if(SelfActive && DeselectWhenDeactivated)
            {
                if (SelectionManager != null)
                    SelectionManager.DeselectWidget(Widget);
                else
                    IsSelected = false;
            }
        }
    }
}
