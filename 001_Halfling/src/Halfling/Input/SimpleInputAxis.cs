namespace Halfling.Input
{
    /// <summary>
    /// Provides an <see cref="InputAxis"/> that uses simple backing values to provide its state.
    /// </summary>
    public partial class SimpleInputAxis : InputAxis
    {
        /// <inheritdoc />
        public override float Value
        {
            get { return _value; }
        }

        /// <inheritdoc />
        public override float PrevValue
        {
            get { return _prevValue; }
        }

        /// <summary>
        /// Constructs a new <see cref="SimpleInputAxis"/>.
        /// </summary>
        /// <param name="im">The <see cref="InputManager"/> managing this simple input axis.</param>
        /// <param name="value">The initial value for this axis.</param>
        /// <param name="prevValue">The initial previous value for this axis.</param>
        public SimpleInputAxis(InputManager im, float value=0, float prevValue=0)
        {
            if (im == null)
                throw new System.ArgumentNullException("im");

            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        /// <summary>
        /// Updates the axis to a new state.
        /// </summary>
        /// <param name="value">The new value for this axis.</param>
        public void Update(float value)
        {
            _prevValue = _value;
            _value = value;
        }

        /// <summary>
        /// Updates the axis to a new state.
        /// </summary>
        /// <param name="value">The new value for this axis.</param>
        /// <param name="prevValue">The new previous value for this axis.</param>
        public void Update(float value, float prevValue)
        {
            _value = value;
            _prevValue= prevValue;
        }

        protected sealed override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
