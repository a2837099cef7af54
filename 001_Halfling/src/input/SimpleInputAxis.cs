/*
 * A float axis whose values are pushed in by its owner. The one-argument Update shifts the old
 * value into PrevValue: with Value 2, Update(5) gives Value 5 and PrevValue 2. The two-argument
 * form overwrites both.
 */
using System;

namespace Halfling.Input
{
    public partial class SimpleInputAxis : InputAxis
    {
        public override float Value => _value;

        public override float PrevValue => _prevValue;

        public SimpleInputAxis(InputManager im, float value = 0, float prevValue = 0)
        {
            if (im == null) { throw new ArgumentNullException(nameof(im)); }
            
            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        public void Update(float value)
        {
            _prevValue = _value;
            _value = value;
        }
        public void Update(float value, float prevValue)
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
