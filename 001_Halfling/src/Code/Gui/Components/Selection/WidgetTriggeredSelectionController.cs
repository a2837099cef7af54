using System;

using Halfling.Graphics;
using Halfling.Events;
using Halfling.Input;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Selection
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTriggeredSelectionController : WidgetSelectionController
    {
        /// <summary>
        /// Gets or sets the ITrigger that will cause this controller to select or deselect its Widget.
        /// Throws ArgumentNullException if the new value is null.
        /// </summary>
        public ITrigger Trigger
        {
            get { return p_trigger; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (ReferenceEquals(value, p_trigger))
                {
                    return;
                }
                if (IsActive && p_trigger != null)
                {
                    WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered);
                }
                p_trigger = value;
                if (IsActive)
                {
                    WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered);
                }
            }
        }

        /// <summary>
        /// Copies the settings from another controller.
        /// This does not affect the selection state of the controller or the associated Widget in any way.
        /// </summary>
        public void CopySettingsFrom(WidgetTriggeredSelectionController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            base.CopySettingsFrom(other);
            EnableSelect = other.EnableSelect;
            EnableDeselect = other.EnableDeselect;
        }

        protected override void OnComponentActivated()
        {
            WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered);
        }

        protected override void OnComponentDeactivated()
        {
            WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered);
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
