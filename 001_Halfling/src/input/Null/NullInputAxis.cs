/*
 * An axis fixed at zero: Value and PrevValue both read 0. It needs only a non-null InputManager to
 * report as its owner.
 */
using System;

namespace Halfling.Input.Null
{
    public partial class NullInputAxis : InputAxis
    {
        public override float Value => 0;

        public override float PrevValue => 0;

        public NullInputAxis(InputManager im)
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
