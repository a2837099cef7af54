/*
 * A button that is never down, either now or on the previous read. It is owned by the given
 * non-null InputManager.
 */
using System;

namespace Halfling.Input.Null
{
    public partial class NullInputButton : InputButton
    {
        public override bool IsDown => false;
        public override bool WasDown => false;

        public NullInputButton(InputManager im)
        {
            if (im == null) { throw new ArgumentNullException(nameof(im)); }
            
            _im = im;
        }

        protected override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
