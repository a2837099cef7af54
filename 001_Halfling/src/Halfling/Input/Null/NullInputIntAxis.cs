/*
 * Gives an integer input axis that always reads zero, now and before, for the given manager; a
 * null manager throws ArgumentNullException at construction.
 */
using System;

namespace Halfling.Input.Null
{
    public partial class NullInputIntAxis : InputIntAxis
    {
        public override int Value
        {
            get { return 0; }
        }

        public override int PrevValue
        {
            get { return 0; }
        }

        public NullInputIntAxis(InputManager im)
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
