/*
 * An input axis whose current and previous values come from the two supplied functions, called
 * again on every read. The base class is given the stored InputManager. The constructor rejects
 * null for any of its three arguments.
 */
using System;
using Halfling.Math;

namespace Halfling.Input
{
	/// <summary>
	/// An InputAxis that determines its Value via one or more delegates.
	/// </summary>
	public partial class DelegatedInputAxis : InputAxis
	{
		public override float Value
		{
			get { return _value(); }
		}

		public override float PrevValue
		{
			get { return _prevValue(); }
		}

		public DelegatedInputAxis(InputManager im, Func<float> value, Func<float> prevValue)
		{
			if ( im == null )
				throw new ArgumentNullException(nameof(im));

			if ( value == null )
				throw new ArgumentNullException(nameof(value));

			if ( prevValue == null )
				throw new ArgumentNullException(nameof(prevValue));

			_im = im;
			_value = value;
			_prevValue = prevValue;
		}

		protected override InputManager GetInputManager()
		{
			return _im;
		}
	}
}
