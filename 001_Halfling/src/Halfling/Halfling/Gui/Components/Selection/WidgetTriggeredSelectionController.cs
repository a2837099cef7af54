using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
    /// <summary>
    ///     A widget selection controller that selects and deselects based on an event.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTriggeredSelectionController : WidgetSelectionController
    {
        /// <summary>
        ///     The event that triggers the selection or deselection. Not null.
        /// </summary>
        public ITrigger Trigger
        {
            get => p_trigger;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value == p_trigger) return;

                if (IsActive)
                {
                    if (p_trigger != null) WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, nameof(Trigger.Triggered), OnTriggered);
                }

                p_trigger = value;

                // if the component is active, subscribe to the new trigger
                if (IsActive) WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, nameof(Trigger.Triggered), OnTriggered);
            }
        }

        /// <summary>
        ///     Copies all settings from the other component. This will NOT copy the trigger.
        /// </summary>
        /// <param name="other">The controller to copy from. Not null.</param>
        public void CopySettingsFrom(WidgetTriggeredSelectionController other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);
            EnableSelect = other.EnableSelect;
            EnableDeselect = other.EnableDeselect;
        }

        /// <inheritdoc />
        protected override void OnComponentActivated()
        {
            WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, nameof(Trigger.Triggered), OnTriggered);
        }

        /// <inheritdoc />
        protected override void OnComponentDeactivated()
        {
            WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, nameof(Trigger.Triggered), OnTriggered);
        }

        private void OnTriggered(object sender, EventArgs e)
        {
            if (IsSelected && EnableDeselect)
            {
                AttemptToDeselect();
            }
            else if (EnableSelect)
            {
                AttemptToSelect();
            }
        }
    }
}
