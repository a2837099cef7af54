using System;
using Halfling.Geometry;

namespace Halfling.Input
{
    /// <summary>
    /// Represents a 2D input controller (e.g. joystick or pair of buttons).
    /// </summary>
    public abstract partial class InputAxis
    {
        /// <summary>
        /// Occurs when the value of this input changes.
        /// </summary>
        public event EventHandler<EventArgs> Changed
        {
            add
            {
                var wasNull = (e_changed == null);
                e_changed += value;
                if (wasNull && e_changed != null) ((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource(this);
            }
            remove
            {
                var wasNull = (e_changed != null);
                e_changed -= value;
                if (wasNull && e_changed == null) ((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource(this);
            }
        }

        /// <summary>
        /// Gets the relative amount that this axis changed (Value - PrevValue).
        /// </summary>
        public float Delta { get { return (Value - PrevValue); } }

        void IInputEventSource.InvokeEvents()
        {
            if (e_changed != null && !Value.Equals(PrevValue)) e_changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary> 
        public static implicit operator float(InputAxis axis)
        {
            if (axis == null) throw new ArgumentNullException("axis");
            return axis.Value;
        }
    }
}
