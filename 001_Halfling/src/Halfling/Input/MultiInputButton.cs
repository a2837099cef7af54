using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// Defines the method used to combine a MultiInputButton.
	/// </summary>
	public enum ButtonCombineMode
	{
		/// <summary>
		/// All inputs must be pressed to emulate the input.
		/// </summary>
		All,
		/// <summary>
		/// Any input can be pressed to emulate the input.
		/// </summary>
		Any,
		/// <summary>
		/// Only one input must be pressed to emulate the input.
		/// </summary>
		One,
		/// <summary>
		/// Only if none of the inputs are pressed will the input emulate pressed.
		/// </summary>
		None
	}

	/// <summary>
	/// A digital input which combines N inputs using a ButtonCombineMode.
	/// </summary>
	public partial class MultiInputButton : InputButton
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiInputButton"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="mode">The combination to use.</param>
		/// <param name="inputs">The buttons to combine.</param>
		public MultiInputButton(InputManager im, ButtonCombineMode mode, params IInputButton[] inputs)
		{
			if (im == null) throw new ArgumentNullException("im");
			if (inputs == null) throw new ArgumentNullException("inputs");
			_im = im;
			_mode = mode;
            _inputs = (IInputButton[])inputs.Clone();
		}

		/// <summary>
		/// Gets a value indicating whether this input is currently pressed down.
		/// </summary>
		public override bool IsDown 
		{
			get 
			{
				var countDown = 0;
				foreach(var input in _inputs)
					if (input.IsDown) countDown++;
				return GetStateForCount(countDown);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this input was down when it was last checked.
		/// </summary>
		public override bool WasDown 
		{
			get 
			{
				var countDown = 0;
                foreach (var input in _inputs)
                    if (input.WasDown) countDown++;
				return GetStateForCount(countDown);
			}
		}

		bool GetStateForCount(int countDown)
		{
			switch(_mode)
			{
				case ButtonCombineMode.All: 	return (countDown == _inputs.Length);
				case ButtonCombineMode.Any: 	return (countDown >= 1);
				case ButtonCombineMode.One: 	return (countDown == 1);
				case ButtonCombineMode.None: 	return (countDown == 0);
				default:						throw new NotSupportedException(String.Format("Unknown ButtonCombineMode '{0}'.", _mode));
			}
		}

		/// <summary>
		/// Gets a value indicating the InputManager that produced this button.
		/// </summary>
		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
