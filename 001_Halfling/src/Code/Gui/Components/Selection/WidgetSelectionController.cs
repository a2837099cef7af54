using System;
using System.ComponentModel;

using Halfling.Graphics;
using Halfling.Events;
using Halfling.Input;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Selection
{
    /// <summary>
    /// A CLOSED Component that links a Widget to an ISelectionManager as a Selectable Widget,
    /// represented by the IsSelected property, and optionally the SelectionManager as well.
    /// </summary>
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class WidgetSelectionController : WidgetComponent
    {
        public event EventHandler<EventArgs> Selected;
        public event EventHandler<EventArgs> Deselected;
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
        /// Gets whether the controller's Widget is in the SelectionManager.
        /// Even if this property says the Widget is selected, it will not be selected if the SelectManager is null.
        /// </summary>
        [Serialization.Serialize(Optional = true)]
        public bool IsSelected
        {
            get { return p_isSelected; }
            private set
            {
                if (value == p_isSelected)
                {
                    return;
                }
                p_isSelected = value;
                if (value)
                {
                    if (Selected != null)
                    {
                        Selected(this, EventArgs.Empty);
                    }
                }
                else
                {
                    if (Deselected != null)
                    {
                        Deselected(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the ISelectionManager being used.
        /// Can be null, in which case the controller keeps track of IsSelected by itself.
        /// </summary>
        public ISelectionManager SelectionManager
        {
            get { return p_selectionManager; }
            set
            {
                if (ReferenceEquals(value, p_selectionManager))
                {
                    return;
                }
                if (p_selectionManager != null)
                {
                    WeakEventHandler.Unsubscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, "WidgetSelected", OnManagerSelectedOrDeselectedWidget);
                    WeakEventHandler.Unsubscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, "WidgetDeselected", OnManagerSelectedOrDeselectedWidget);
                }
                p_selectionManager = value;
                if (p_selectionManager != null)
                {
                    WeakEventHandler.Subscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, "WidgetSelected", OnManagerSelectedOrDeselectedWidget);
                    WeakEventHandler.Subscribe<ISelectionManager, WidgetEventArgs>(p_selectionManager, "WidgetDeselected", OnManagerSelectedOrDeselectedWidget);
                    if (Widget != null)
                    {
                        IsSelected = p_selectionManager.IsWidgetSelected(Widget);
                    }
                    else
                    {
                        IsSelected = false;
                    }
                }
                else
                {
                    IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Copies the settings from another controller.
        /// This does not affect the selection state of the controller or the associated Widget in any way.
        /// </summary>
        public void CopySettingsFrom(WidgetSelectionController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            DeselectWhenDeactivated = other.DeselectWhenDeactivated;
        }

        /// <summary>
        /// Tries to insert the Widget into the SelectionManager.
        /// </summary>
        /// <returns>True if no Manager is provided; otherwise false if there is no Widget or the Manager returns false.</returns>
        public bool AttemptToSelect()
        {
            if (SelectionManager == null)
            {
                IsSelected = true;
                return true;
            }
            return Widget != null && SelectionManager.AttemptToSelect(Widget);
        }

        /// <summary>
        /// Tries to remove the Widget from the SelectionManager.
        /// </summary>
        ///<returns>True if the SelectionManager wasn't provided or it returns true.</returns>
        public bool AttemptToDeselect()
        {
            if (SelectionManager == null)
            {
                IsSelected = false;
                return true;
            }
            return Widget == null || SelectionManager.AttemptToDeselect(Widget);
        }

        protected override void OnComponentAttached(Widget widget)
        {
            if (SelectionManager != null)
            {
                IsSelected = SelectionManager.IsWidgetSelected(widget);
            }
            widget.Deactivated += OnWidgetDeactivated;
            widget.InputDeactivated += OnWidgetDeactivated;
        }

        protected override void OnComponentDetached(Widget widget)
        {
            if (SelectionManager != null)
            {
                IsSelected = false;
            }
            widget.Deactivated -= OnWidgetDeactivated;
            widget.InputDeactivated -= OnWidgetDeactivated;
        }

        private void OnManagerSelectedOrDeselectedWidget(object sender, WidgetEventArgs e)
        {
            if (Widget == null || !ReferenceEquals(e.Widget, Widget))
            {
                return;
            }
            IsSelected = SelectionManager.IsWidgetSelected(Widget);
        }

        private void OnWidgetDeactivated(object sender, EventArgs e)
        {
            if (!SelfActive || !DeselectWhenDeactivated)
            {
                return;
            }
            if (SelectionManager != null)
            {
                SelectionManager.DeselectWidget(Widget);
            }
            else
            {
                IsSelected = false;
            }
        }
    }
}
