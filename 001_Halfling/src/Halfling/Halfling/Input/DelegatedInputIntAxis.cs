using System;

namespace Halfling.Input
{
	/// <summary>
	/// An InputIntAxis that uses delegates to get its values.
	/// </summary>
	public class DelegatedInputIntAxis : InputIntAxis
	{
		#region Public data members


		#region Public Properties

		/// <summary>
		/// Get the current value of this input.
		/// </summary>
		/// <value>The integer value for this input.</value>
		public override int Value
		{
			get
			{
				return _value();
			}
		}

		/// <summary>
		/// Gets the previous value of this input.
		/// </summary>
		/// <value>A previous value for this input.</value>
		public override int PrevValue
		{
			get
			{
				return _prevValue();
			}
		}
		#endregion

		#endregion
		#region Private data members


		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegatedInputIntAxis"/> class.
		/// </summary>
		/// <param name="im">The controling InputManager</param>
		/// <param name="value">A function to call when the current value is needed.</param>
		/// <param name="prevValue">A function to call when the previous value is needed.</param>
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
		protected override InputManager GetInputManager()
		{
			return _im;
		}
		#endregion
		#region Private fields

		private Func<int> _prevValue;

		private Func<int> _value;

		private InputManager _im;
		#endregion

		#endregion
	}
}
