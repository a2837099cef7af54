/*
 * Base for toggles whose subclasses drive IsOn, raising IsOnChanged only when the value actually
 * changes.
 */
using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Base implementation of <see cref="IToggle"/>.
    /// </summary>
    public abstract partial class BaseToggle
    {
        /// <inheritdoc/>
        public event EventHandler<EventArgs> IsOnChanged;

        /// <inheritdoc/>
        public bool IsOn
        {
            get => p_isOn;
            // Protected, so only subclasses can change the state; outside code just reads it.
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
