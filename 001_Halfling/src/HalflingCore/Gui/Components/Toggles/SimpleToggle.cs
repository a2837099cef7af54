using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Represents a simple toggle component with manual control.
    /// </summary>
    public partial class SimpleToggle
    {
        /// <summary>
        /// Event raised when this toggle object's IsOn property changes.
        /// </summary>
        public event EventHandler<EventArgs> IsOnChanged;

        /// <summary>
        /// Gets/sets whether this toggle is on or not.
        /// </summary>
        public bool IsOn
        {
            get { return p_isOn; }
            set
            {
                if (value != p_isOn)
                {
                    p_isOn = value;
                    IsOnChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Initializes a new SimpleToggle object.
        /// </summary>
        /// <param name="isOn">True to initialize toggle as on, false to initialize as off.</param>
        public SimpleToggle(bool isOn)
        {
            IsOn = isOn;
        }
    }
}
