/*
 * The integer version of the pushed-in axis. With Value 3, Update(7) yields Value 7 and PrevValue
 * 3, so a change of 4 can be read from the pair. Update(value, prevValue) writes both without
 * shifting.
 */
using System;

namespace Halfling.Input
{
    public partial class SimpleInputIntAxis : InputIntAxis
    {
        public override int Value => _value;

        public override int PrevValue => _prevValue;

        public SimpleInputIntAxis(InputManager im, int value = 0, int prevValue = 0)
        {
            if (im == null) { throw new ArgumentNullException(nameof(im)); }
            
            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        public void Update(int value)
        {
            _prevValue = _value;
            _value = value;
        }
        public void Update(int value, int prevValue)
        {
            _value = value;
            _prevValue = prevValue;
        }

        protected sealed override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
