/*
 * Gives an input button that is never down, now or before, for the given manager; a null manager
 * throws ArgumentNullException at construction.
 */
using System;

namespace Halfling.Input.Null
{
    public partial class NullInputButton : InputButton
    {
        public override bool IsDown
        {
            get { return false; }
        }

        public override bool WasDown
        {
            get { return false; }
        }

        public NullInputButton(InputManager im)
        {
            if (im == null)
                throw new ArgumentNullException("im");

            _im = im;
        }

        protected override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
