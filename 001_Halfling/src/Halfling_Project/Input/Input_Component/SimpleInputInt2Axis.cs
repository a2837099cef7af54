using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// Represents a 2-dimensional input integer axis controller with simple, setter-based input (e.g. a mouse).
	/// </summary>
	public partial class SimpleInputInt2Axis : InputInt2Axis
	{
		/// <summary>
		/// Gets the X axis of this Input2Axis.
		/// </summary>
		public override InputIntAxis X
		{
			get { return _x; }
		}

		/// <summary>
		/// Gets the Y axis of this Input2Axis.
		/// </summary>
		public override InputIntAxis Y
		{
			get { return _y; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleInputInt2Axis"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="value">The initial value.</param>
		/// <param name="prevValue">The initial previous value.</param>
		public SimpleInputInt2Axis(InputManager im, IntVector2D value = default(IntVector2D), IntVector2D prevValue = default(IntVector2D))
		{
			if (im == null) throw new ArgumentNullException("im");
			_im = im;
			_x = new SimpleInputIntAxis(im, value.X, prevValue.X);
			_y = new SimpleInputIntAxis(im, value.Y, prevValue.Y);
		}

		/// <summary>
		/// Updates the axis value.
		/// </summary>
		/// <param name="value">The new axis value.</param>
		public void Update(IntVector2D value)
		{
			_x.Update(value.X); _y.Update(value.Y);
		}

		/// <summary>
		/// Updates the axis value.
		/// </summary>
		/// <param name="value">The new axis value.</param>
		/// <param name="prevValue">The new previous axis value.</param>
		public void Update(IntVector2D value, IntVector2D prevValue)
		{
			_x.Update(value.X, prevValue.X); _y.Update(value.Y, prevValue.Y); 
		}

		/// <summary>
		/// Gets a value indicating the InputManager that produced this axis.
		/// </summary>
		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
