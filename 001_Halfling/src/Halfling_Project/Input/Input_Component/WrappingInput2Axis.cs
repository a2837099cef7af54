using System;

namespace Halfling.Input
{
	/// <summary>
	/// Represents an Input2Axis which wraps two InputAxises.
	/// </summary>
	public partial class WrappingInput2Axis : Input2Axis
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WrappingInput2Axis"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="x">The X axis.</param>
		/// <param name="y">The Y axis.</param>
		public WrappingInput2Axis(InputManager im, InputAxis x, InputAxis y)
		{
			if (im == null) throw new ArgumentNullException("im");
			if (x == null) throw new ArgumentNullException("x");
			if (y == null) throw new ArgumentNullException("y");
			_im = im;
			X = x;
			Y = y;
		}

		/// <summary>
		/// Gets a value indicating the InputManager that produced this axis.
		/// </summary>
		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
