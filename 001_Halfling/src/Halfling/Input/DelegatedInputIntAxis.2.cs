/*
 * Wraps two caller-supplied functions as an integer input axis, with the input manager handed to
 * the base class through GetInputManager.
 */
using Halfling.Geometry;
using System;

namespace Halfling.Input {
    public class DelegatedInputIntAxis : InputIntAxis {
        private readonly InputManager _im;

        private readonly Func<int> _value;
        public override int Value {
            get {
                // The function runs on every read, so nothing is cached and the result reflects
                // whatever state it reads at that moment; PrevValue works the same way.
                return _value();
            }
        }

        private readonly Func<int> _prevValue;
        public override int PrevValue {
            get {
                return _prevValue();
            }
        }

        public DelegatedInputIntAxis(InputManager im, Func<int> value, Func<int> prevValue) {
            // Any null argument fails here, so the accessors never need null checks.
            if (im == null) {
                throw new System.ArgumentNullException(nameof(im));
            }
            if (value == null) {
                throw new System.ArgumentNullException(nameof(value));
            }
            if (prevValue == null) {
                throw new System.ArgumentNullException(nameof(prevValue));
            }

            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        protected override InputManager GetInputManager() {
            return _im;
        }
    }
}
