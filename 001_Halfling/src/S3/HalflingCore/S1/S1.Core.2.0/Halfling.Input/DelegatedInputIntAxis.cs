/*
 * Adapts two caller-supplied functions into an integer input axis, calling them on every read of
 * the current and previous value instead of storing numbers.
 */
using System;

namespace Halfling.Input
{
    public partial class DelegatedInputIntAxis : InputIntAxis
    {
        public override int Value {
            get {
                return _value();
            }
        }
        public override int PrevValue {
            get {
                return _prevValue();
            }
        }

        /// <summary>
        /// All three arguments are required; a null one throws ArgumentNullException naming it
        /// before any field is set.
        /// </summary>
        public DelegatedInputIntAxis(InputManager im, Func<int> value, Func<int> prevValue)
        {
            if (im == null)
            {
                throw new ArgumentNullException("im");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (prevValue == null)
            {
                throw new ArgumentNullException("prevValue");
            }
            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        /// <summary>
        /// Returns the manager passed at construction.
        /// </summary>
        protected override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
