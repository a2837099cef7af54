using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Represents a toggle.
    /// </summary>
    public abstract partial class BaseToggle
    {
        /// <summary>
        /// Occurs when the value of <see cref="IsOn"/> has changed.
        /// </summary>
        public event EventHandler<EventArgs> IsOnChanged;

        public bool IsOn
        {
            get
            {
                return p_isOn;
            }
            protected set
            {
                // Make sure the value has changed.
                if (value != p_isOn)
                {
                    p_isOn = value;

                    // Raise the event.
                    IsOnChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
