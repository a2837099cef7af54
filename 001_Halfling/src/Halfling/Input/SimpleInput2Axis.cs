using Halfling.Geometry;

namespace Halfling.Input
{
    /// <summary>
    /// Provides a <see cref="Input2Axis"/> that uses simple backing values to provide its state.
    /// </summary>
    public partial class SimpleInput2Axis : Input2Axis
    {
        /// <inheritdoc />
        public override InputAxis X
        {
            get { return _x; }
        }

        /// <inheritdoc />
        public override InputAxis Y
        {
            get { return _y; }
        }

        /// <summary>
        /// Constructs a new <see cref="SimpleInput2Axis"/>.
        /// </summary>
        /// <param name="im">The <see cref="InputManager"/> managing this simple input axis.</param>
        /// <param name="value">The initial value for this axis.</param>
        /// <param name="prevValue">The initial previous value for this axis.</param>
        public SimpleInput2Axis(InputManager im, Vector2D value=default(Vector2D), Vector2D prevValue=default(Vector2D))
        {
            if (im == null)
                throw new System.ArgumentNullException("im");

            _im = im;
            _x = new SimpleInputAxis(im, value.X, prevValue.X);
            _y = new SimpleInputAxis(im, value.Y, prevValue.Y);
        }

        /// <summary>
        /// Updates the axis to a new state.
        /// </summary>
        /// <param name="value">The new value for this axis.</param>
        public void Update(Vector2D value)
        {
            _x.Update(value.X);
            _y.Update(value.Y);
        }

        /// <summary>
        /// Updates the axis to a new state.
        /// </summary>
        /// <param name="value">The new value for this axis.</param>
        /// <param name="prevValue">The new previous value for this axis.</param>
        public void Update(Vector2D value, Vector2D prevValue)
        {
            _x.Update(value.X, prevValue.X);
            _y.Update(value.Y, prevValue.Y);
        }

        protected sealed override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
