/*
 * Holds a publicly settable on/off flag and raises IsOnChanged whenever an assignment actually
 * changes it.
 */
using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Simple <see cref="IToggle"/> implementation.
    /// </summary>
    public partial class SimpleToggle
    {
        /// <inheritdoc/>
        public event EventHandler<EventArgs> IsOnChanged;

        /// <inheritdoc/>
        public bool IsOn
        {
            get => p_isOn;
            set
            {
                // Assigning the value it already holds does nothing, so listeners only hear about
                // real transitions.
                if (value != p_isOn)
                {
                    p_isOn = value;
                    IsOnChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SimpleToggle(bool isOn)
        {
            this.IsOn = isOn;
        }
    }
}
