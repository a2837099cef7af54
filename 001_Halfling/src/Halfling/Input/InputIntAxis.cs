using System;

namespace Halfling.Input
{
    /// <summary>
    /// Represents a 1d'l integer input axis controller (e.g. joystick).
    /// </summary>
    public abstract partial class InputIntAxis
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

        float IInputAxis<float>.Value { get { return Value; } }

        float IInputAxis<float>.PrevValue { get { return PrevValue; } }

        void IInputEventSource.InvokeEvents()
        {
            if (e_changed != null && Value != PrevValue) e_changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary>
        public static implicit operator int(InputIntAxis axis)
        {
            if (axis == null) throw new ArgumentNullException("axis");
            return axis.Value;
        }

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary>
        public static implicit operator float(InputIntAxis axis)
        {
            if (axis == null) throw new ArgumentNullException("axis");
            return axis.Value;
        }
    }
}
