using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// A two-dimensional input axis that uses delegates to get its values.
	/// </summary>
	public class DelegatedInput2Axis : WrappingInput2Axis
	{
		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegatedInput2Axis"/> class.
		/// </summary>
		/// <param name="im">The controling InputManager.</param>
		/// <param name="value">Returns the current value for this item.</param>
		/// <param name="prevValue">Returns the previous value for this item.</param>
		public DelegatedInput2Axis(InputManager im, Func<Vector2D> value, Func<Vector2D> prevValue) : base(im, new DelegatedInputAxis(im, () => value().X, () => prevValue().X), new DelegatedInputAxis(im, () => value().Y, () => prevValue().Y))
		{
		}
		#endregion
	}
}
