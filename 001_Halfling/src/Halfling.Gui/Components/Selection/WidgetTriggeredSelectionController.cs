namespace Halfling.Gui.Components.Selection
{
    using System;

    /// <summary>
    /// Provides the ability to mark a WidgetComponent as selected, with
    /// a trigger that can be manually triggered or be used to trigger
    /// this widget selection controller to change between selected/deselected states.
    /// </summary>
    public class WidgetTriggeredSelectionController : WidgetSelectionController
    {
        #region Constructors

        public WidgetTriggeredSelectionController(ITrigger trigger)
        {
            if (trigger == null)
                throw new ArgumentNullException("trigger");

            Trigger = trigger;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the Widget can be deselected after already being selected,
        /// by triggering the Trigger property when this widget component is selected.
        /// </summary>
        public bool EnableDeselect { get; set; }

        /// <summary>
        /// Gets or sets whether triggering the Trigger property selects the Widget when it is not selected.
        /// </summary>
        public bool EnableSelect { get; set; } = true;

        /// <summary>
        /// Gets or sets the trigger to use to move between selected/deselected states.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">The value is null.</exception>
        public ITrigger Trigger {
            get { return p_trigger; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value != p_trigger)
                {
                    if (IsActive && p_trigger != null)
                        p_trigger.Triggered -= OnTriggered;

                    p_trigger = value;

                    if (IsActive)
                        p_trigger.Triggered += OnTriggered;
                }
            }
        }

        #endregion

        #region Methods

        public void CopySettingsFrom(WidgetTriggeredSelectionController other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            base.CopySettingsFrom(other);

            EnableSelect = other.EnableSelect;
            EnableDeselect = other.EnableDeselect;
        }

        /// <summary>
        /// Actives this component.
        /// </summary>
        protected override void OnComponentActivated()
        {
            Trigger.Triggered += OnTriggered;
        }

        /// <summary>
        /// Deactivates this component.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            Trigger.Triggered -= OnTriggered;
        }

        private void OnTriggered(object sender, EventArgs e)
        {
            if (IsSelected && EnableDeselect)
                AttemptToDeselect();
            else if (EnableSelect)
                AttemptToSelect();
        }

        #endregion

        #region Fields

        private ITrigger p_trigger;

        #endregion
    }
}
