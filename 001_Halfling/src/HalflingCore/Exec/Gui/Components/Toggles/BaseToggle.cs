using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// A base class for toggles that implements most of the boilerplate so that derived classes can focus on the actual toggling logic.
    /// </summary>
    public abstract class BaseToggle : IToggle
    {
        private bool p_isOn;

        /// <summary>
        /// Triggered when <see cref="IsOn"/> changes.
        /// </summary>
        public event EventHandler<System.EventArgs> IsOnChanged;

        /// <summary>
        /// Gets the current on-state value of this toggle.
        /// </summary>
        public bool IsOn
        {
            get => p_isOn;
            protected set
            {
                if (value != p_isOn)
                {
                    p_isOn = value;
                    IsOnChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }
    }
}
