/*
 * Provides an integer input axis whose current and previous values come from callbacks that are
 * called on every read, so nothing is cached.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Halfling.Input
{
    public partial class DelegatedInputIntAxis : InputIntAxis
    {
        /// <summary>
        /// Whatever the callback returns at the moment of reading.
        /// </summary>
        public override int Value
        {
            get => _value();
        }

        public override int PrevValue
        {
            get => _prevValue();
        }

        /// <summary>
        /// All three arguments must be non-null, or ArgumentNullException is thrown before any
        /// field is set.
        /// </summary>
        public DelegatedInputIntAxis(InputManager im, Func<int> value, Func<int> prevValue)
        {
            if (im == null) throw new ArgumentNullException(nameof(im));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (prevValue == null) throw new ArgumentNullException(nameof(prevValue));
            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        /// <summary>
        /// Returns the manager supplied at construction.
        /// </summary>
        protected override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
