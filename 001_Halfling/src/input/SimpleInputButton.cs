/*
 * A button whose state is pushed in by its owner. Update(isDown) moves the current state into
 * WasDown first, so after a press IsDown is true and WasDown false for one update. The
 * two-argument form sets both directly.
 */
using System;

namespace Halfling.Input
{
    public partial class SimpleInputButton : InputButton
    {
        public override bool IsDown => _isDown;
        public override bool WasDown => _wasDown;

        public SimpleInputButton(InputManager im, bool isDown = false, bool wasDown = false)
        {
            if (im == null) { throw new ArgumentNullException(nameof(im)); }
            
            _im = im;
            _isDown = isDown;
            _wasDown = wasDown;
        }

        public void Update(bool isDown)
        {
            _wasDown = _isDown;
            _isDown = isDown;
        }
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
