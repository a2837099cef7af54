/*
 * Builds input axes whose current and previous readings come from caller-supplied functions
 * instead of stored state. The two-dimensional versions split a vector function into separate X
 * and Y axes and pass them to a wrapping base class.
 */
using Halfling.Geometry;
using System;

namespace Halfling.Input {
    public class DelegatedInputInt2Axis : WrappingInputInt2Axis {
        /// <summary>
        /// Null vector functions are not caught here, because the per-component lambdas are never
        /// null; a null value or prevValue fails only when an axis is read.
        /// </summary>
        public DelegatedInputInt2Axis(InputManager im, Func<IntVector2D> value, Func<IntVector2D> prevValue)
            : base(im, 
                  new DelegatedInputIntAxis( im, () => value().X, () => prevValue().X), 
                  new DelegatedInputIntAxis(im, () => value().Y, () => prevValue().Y)) {

        }
    }

    public class DelegatedInputIntAxis : InputIntAxis {

        private readonly InputManager _im;
        private readonly Func<int> _value;
        private readonly Func<int> _prevValue;

        /// <summary>
        /// The delegate is invoked on every access and nothing is cached.
        /// </summary>
        public override int Value { get => _value(); }

        public override int PrevValue { get => _prevValue(); }

        public DelegatedInputIntAxis(InputManager im, Func<int> value, Func<int> prevValue) 
            : base() {

            if (im == null) throw new ArgumentNullException(nameof(im));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (prevValue == null) throw new ArgumentNullException(nameof(prevValue));

            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        protected override InputManager GetInputManager() {
            return _im;
        }
    }

    public class DelegatedInput2Axis : WrappingInput2Axis {

        public DelegatedInput2Axis(InputManager im, Func<Vector2D> value, Func<Vector2D> prevValue)
            : base(im, 
                  new DelegatedInputAxis(im, () => value().X, () => prevValue().X), 
                  new DelegatedInputAxis(im, () => value().Y, () => prevValue().Y)) {

        }
    }

}
