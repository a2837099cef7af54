/*
 * Wraps two caller-supplied delegates as an input button, invoking them on every read of IsDown or
 * WasDown rather than storing any state here.
 */
using System;

namespace Halfling.Input {
	public partial class DelegatedInputButton : InputButton {
		public override bool IsDown => _isDown();
		public override bool WasDown => _wasDown();

		public DelegatedInputButton(InputManager im, Func<bool> isDown, Func<bool> wasDown) {
			// Nulls are rejected at construction rather than on a later property read.
			if (im is null) throw new ArgumentNullException(nameof(im));
			if (isDown is null) throw new ArgumentNullException(nameof(isDown));
			if (wasDown is null) throw new ArgumentNullException(nameof(wasDown));

			_im = im;
			_isDown = isDown;
			_wasDown = wasDown;
		}

		protected override InputManager GetInputManager() {
			return _im;
		}
	}
}
