/*
 * The integer counterpart of the zero axis: Value and PrevValue both read 0. The manager passed in
 * must not be null.
 */
using System;

namespace Halfling.Input.Null
{
    public partial class NullInputIntAxis : InputIntAxis
    {
        public override int Value => 0;

        public override int PrevValue => 0;

        public NullInputIntAxis(InputManager im)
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
