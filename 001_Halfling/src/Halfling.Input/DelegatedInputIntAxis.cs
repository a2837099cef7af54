/*
 * Wraps two caller-supplied delegates as an integer input axis; Value and PrevValue invoke them on
 * every read, so no value is stored here.
 */
using System;

namespace Halfling.Input {
	public partial class DelegatedInputIntAxis : InputIntAxis {
		public override int Value => _value();
		public override int PrevValue => _prevValue();
		/// <summary>
		/// Each argument must be non-null; a null throws at construction.
		/// </summary>
		public DelegatedInputIntAxis(InputManager im, Func<int> value, Func<int> prevValue) {
			if (im is null) throw new ArgumentNullException(nameof(im));
			if (value is null) throw new ArgumentNullException(nameof(value));
			if (prevValue is null) throw new ArgumentNullException(nameof(prevValue));

			_im = im;
			_value = value;
			_prevValue = prevValue;
		}

		protected override InputManager GetInputManager() {
			return _im;
		}
	}
}
