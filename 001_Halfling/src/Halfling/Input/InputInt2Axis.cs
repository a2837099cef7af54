using System;
using Halfling.Geometry;

namespace Halfling.Input
{
    /// <summary>
    /// Represents a 2D integer input controller (e.g. joystick or pair of buttons).
    /// </summary>
    public abstract partial class InputInt2Axis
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
        /// Gets the input axis for X axis (horizontal).
        /// </summary>
        IInputAxis<int> IInput2Axis<int>.X { get { return X; } }

        /// <summary>
        /// Gets the input axis for Y axis (vertical).
        /// </summary>
        IInputAxis<int> IInput2Axis<int>.Y { get { return Y; } }

        /// <summary>
        /// Gets the input axis for X axis (horizontal).
        /// </summary>
        IInputAxis<float> IInput2Axis<float>.X { get { return X; } }

        /// <summary>
        /// Gets the input axis for Y axis (vertical).
        /// </summary>
        IInputAxis<float> IInput2Axis<float>.Y { get { return Y; } }

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary>
        public virtual IntVector2D Value { get { return new IntVector2D((int)X, (int)Y); } }

        /// <summary>
        /// Gets the previous value of the input axis.
        /// </summary>
        public virtual IntVector2D PrevValue { get { return new IntVector2D(X.PrevValue, Y.PrevValue); } }

        /// <summary>
        /// Gets the relative amount that this axis changed (Value - PrevValue).
        /// </summary>
        public IntVector2D Delta { get { return (Value - PrevValue); } }

        Vector2D IInputAxis<Vector2D>.Value { get { return new Vector2D((float)X, (float)Y); } }

        Vector2D IInputAxis<Vector2D>.PrevValue { get { return new Vector2D((float)X.PrevValue, (float)Y.PrevValue); } }

        void IInputEventSource.InvokeEvents()
        {
            if (e_changed != null && Value != PrevValue) e_changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary> 
        public static implicit operator IntVector2D(InputInt2Axis axis)
        {
            if (axis == null) throw new ArgumentNullException("axis");
            return axis.Value;
        }

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary> 
        public static implicit operator Vector2D(InputInt2Axis axis)
        {
            if (axis == null) throw new ArgumentNullException("axis");
            return (Vector2D)axis.Value;
        }
    }
}
