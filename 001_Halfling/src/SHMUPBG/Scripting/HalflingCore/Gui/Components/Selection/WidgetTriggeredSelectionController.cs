/*
 * Toggles a widget's selection each time an ITrigger fires, using the select and deselect logic
 * inherited from WidgetSelectionController. The component listens to the trigger only while it is
 * active. Activation subscribes to the trigger and deactivation unsubscribes from it. Swapping
 * Trigger while active moves the subscription from the old trigger to the new one.
 */
using System;
using Halfling.Serialization;
using Halfling.Events;
using Halfling.MathExtensions;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Selection
{
    /// <summary>
    /// Works like the WidgetSelectionController except it regulates selection by
    /// listening to a simple trigger rather than as a result of user input.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTriggeredSelectionController : WidgetSelectionController
    {
        /// <summary>
        /// The trigger to listen to.
        /// </summary>
        public ITrigger Trigger
        {
            get => p_trigger;
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value != p_trigger)
                {
                    // Unsubscribe only while active, because a subscription exists only between
                    // activation and deactivation.
                    if(IsActive && p_trigger != null)
                    {
                        WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, nameof(ITrigger.Triggered), OnTriggered);
                    }
                    p_trigger = value;
                    if (IsActive)
                    {
                        WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, nameof(ITrigger.Triggered), OnTriggered);
                    }
                }
            }
        }

        /// <summary>
        /// Copies configurable settings from the other controller
        /// </summary>
        public void CopySettingsFrom(WidgetTriggeredSelectionController other)
        {
            if (other == null) throw new ArgumentNullException("other");
            // The base call copies DeselectWhenDeactivated, so the enable flags are the only extra
            // settings copied here.
            base.CopySettingsFrom(other);
            EnableSelect = other.EnableSelect;
            EnableDeselect = other.EnableDeselect;
        }

        protected override void OnComponentActivated()
        {
            WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, nameof(ITrigger.Triggered), OnTriggered);
        }

        protected override void OnComponentDeactivated()
        {
            WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, nameof(ITrigger.Triggered), OnTriggered);
        }

        private void OnTriggered(object sender, EventArgs e)
        {
            // When the widget is selected but EnableDeselect is false, control falls through to
            // AttemptToSelect rather than doing nothing. Without a manager, this sets an already
            // true IsSelected again, so no event fires.
            if (IsSelected && EnableDeselect)
                AttemptToDeselect();
            else if (EnableSelect)
                AttemptToSelect();
        }
    }
}
