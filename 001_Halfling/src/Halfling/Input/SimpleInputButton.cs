namespace Halfling.Input
{
    /// <summary>
    /// Provides an <see cref="InputButton"/> that uses simple backing values to provide
    /// its state.
    /// </summary>
    public partial class SimpleInputButton : InputButton
    {
        /// <inheritdoc />
        public override bool IsDown
        {
            get { return _isDown; }
        }

        /// <inheritdoc />
        public override bool WasDown
        {
            get { return _wasDown; }
        }

        /// <summary>
        /// Constructs a new <see cref="SimpleInputButton"/>.
        /// </summary>
        /// <param name="im">The <see cref="InputManager"/> managing this simple input button.</param>
        /// <param name="isDown">The current button state.</param>
        /// <param name="wasDown">The previous button state.</param>
        public SimpleInputButton(InputManager im, bool isDown=false, bool wasDown=false)
        {
            if (im == null)
                throw new System.ArgumentNullException("im");
            
            _im = im;
            _isDown = isDown;
            _wasDown = wasDown;
        }

        /// <summary>
        /// Changes this button to its next state, shifting the current state to the last state.
        /// </summary>
        /// <param name="isDown">The new current button state.</param>
        public void Update(bool isDown)
        {
            _wasDown = _isDown;
            _isDown = isDown;
        }

        /// <summary>
        /// Changes this button to a specific state.
        /// </summary>
        /// <param name="isDown">The new current button state.</param>
        /// <param name="wasDown">The new last button state.</param>
        public void Update(bool isDown, bool wasDown)
        {
            _isDown = isDown;
            _wasDown = wasDown;
        }

        protected sealed override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
