using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Defines a base class for toggles.
    /// </summary>
    public abstract partial class BaseToggle
    {
        public event EventHandler<EventArgs> IsOnChanged;

        /// <summary>
        /// Gets or sets a value output by the toggle.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return p_isOn;
            }
            protected set
            {
                if (value != p_isOn)
                {
                    p_isOn = value;
                    IsOnChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
