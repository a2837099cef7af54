/*
 * Gives an input axis that always reads zero, now and before, for the given manager; a null
 * manager throws ArgumentNullException at construction.
 */
using System;

namespace Halfling.Input.Null
{
    public partial class NullInputAxis : InputAxis
    {
        public override float Value
        {
            get { return 0; }
        }

        public override float PrevValue
        {
            get { return 0; }
        }

        public NullInputAxis(InputManager im)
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
