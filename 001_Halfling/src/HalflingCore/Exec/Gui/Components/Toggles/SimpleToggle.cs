using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// A simple toggle that provides an <see cref="IsOn"/> flag toggled through setting it.
    /// </summary>
    public class SimpleToggle : IToggle
    {
        private bool p_isOn;

        /// <summary>
        /// The event triggered when <see cref="IsOn"/> changes.
        /// </summary>
        public event EventHandler<System.EventArgs> IsOnChanged;

        /// <summary>
        /// Gets or sets the on-value of this toggle.
        /// </summary>
        public bool IsOn
        {
            get => p_isOn;
            set
            {
                if (value != p_isOn)
                {
                    p_isOn = value;
                    IsOnChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleToggle"/> class.
        /// </summary>
        /// <param name="isOn">The initial on-value of this toggle.</param>
        public SimpleToggle(bool isOn)
        {
            IsOn = isOn;
        }
    }
}
