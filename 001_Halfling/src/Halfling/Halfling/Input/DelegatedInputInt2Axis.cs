using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// A two-dimensional integer input axis that uses delegates to get its values.
	/// </summary>
	public class DelegatedInputInt2Axis : WrappingInputInt2Axis
	{
		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegatedInputInt2Axis"/> class.
		/// </summary>
		/// <param name="im">The controling InputManager</param>
		/// <param name="value">A function that returns the current value for this input.</param>
		/// <param name="prevValue">A function that returns the previous value for this input.</param>
		public DelegatedInputInt2Axis(InputManager im, Func<IntVector2D> value, Func<IntVector2D> prevValue)
			: base(im, new DelegatedInputIntAxis(im, () => value().X, () => prevValue().X), new DelegatedInputIntAxis(im, () => value().Y, () => prevValue().Y))
		{
		}
		#endregion
	}
}
