using System;

namespace Halfling.Input
{
	/// <summary>
	/// An InputAxis that uses delegates to get its values.
	/// </summary>
	public class DelegatedInputAxis : InputAxis
	{
		#region Public data members


		#region Public Properties

		/// <summary>
		/// Gets the current value for this input.
		/// </summary>
		/// <value>A floating point number.</value>
		public override float Value
		{
			get
			{
				return _value();
			}
		}

		/// <summary>
		/// Gets the previous value for this input.
		/// </summary>
		/// <value>A floating point number.</value>
		public override float PrevValue
		{
			get
			{
				return _prevValue();
			}
		}
		#endregion

		#endregion
		#region Private data members


		#region Private fields

		private Func<float> _prevValue;
		#endregion
		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegatedInputAxis"/> class.
		/// </summary>
		/// <param name="im">The controling InputManager.</param>
		/// <param name="value">A function that returns the current value of this input.</param>
		/// <param name="prevValue">A function that returns the previous value of this input.</param>
		public DelegatedInputAxis(InputManager im, Func<float> value, Func<float> prevValue)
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
		protected override InputManager GetInputManager()
		{
			return _im;
		}
		#endregion
		#region Private fields

		private Func<float> _value;

		private InputManager _im;
		#endregion

		#endregion
	}
}
