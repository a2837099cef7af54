using System;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Input
{
    public abstract partial class Input2Axis : IInput2Axis<float>, IInputEventSource
    {
        #region Events
        /// <summary>
        /// Occurs when the values of the axises changes.
        /// (Only when: <see cref="Input2Axis.Value"/> != <see cref="Input2Axis.PrevValue"/>)
        /// </summary>
        public event EventHandler<EventArgs> Changed
        {
            add
            {
                bool wasEmpty = (this.e_changed == null);
                this.e_changed += value;
                if (wasEmpty && this.e_changed != null)
                    ((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource(this);
            }
            remove
            {
                bool wasEmpty = (this.e_changed != null);
                this.e_changed -= value;
                if (wasEmpty && this.e_changed == null)
                    ((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource(this);
            }
        }
        #endregion

        #region Implicit           (from IInput2Axis)
        /// <summary>
        /// Gets the X direction as a axis.
        /// </summary>
        IInputAxis<float> IInput2Axis<float>.X => X;

        /// <summary>
        /// Gets the Y direction as a axis.
        /// </summary>
        IInputAxis<float> IInput2Axis<float>.Y => Y;
        #endregion

        #region Interface          (void IInputEventSource)
        /// <summary>
        /// Invokes that should be triggered based on the changes of the input related to this event-source.
        /// </summary>
        void IInputEventSource.InvokeEvents()
        {
            if (e_changed != null && !Value.Equals(PrevValue))
                // Invoke event if values has changed ('ish'), if anyone is subscribed.
                e_changed(this, EventArgs.Empty);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the direction as 2D vector.
        /// </summary>
        public virtual Vector2D Value => new Vector2D((float)X, (float)Y);

        /// <summary>
        /// Gets the direction as 2D vector, from the last state.
        /// </summary>
        public virtual Vector2D PrevValue => new Vector2D(X.PrevValue, Y.PrevValue);

        /// <summary>
        /// Gets the difference between the current (<see cref="Value"/>) and last (<see cref="PrevValue"/>) state
        ///  as a vector.
        /// </summary>
        public Vector2D Delta => Value - PrevValue;
        #endregion

        #region Conversion
        public static implicit operator Vector2D(Input2Axis axis)
        {
            if (axis == null)
                throw new ArgumentNullException(nameof(axis));
            return axis.Value;
        }
        #endregion

        protected Input2Axis()
        { }
    }
}
