/*
 * Holds the manager and the X and Y axes of the wrapping two-axis types.
 */
namespace Halfling.Input
{
	public partial class WrappingInput2Axis
	{
		private readonly InputManager _im;

		/// <summary>
		/// X and Y are get-only, so they can only be set when the object is built.
		/// </summary>
		public override InputAxis X { get; }

		public override InputAxis Y { get; }
	}

	public partial class WrappingInputInt2Axis
	{
		private readonly InputManager _im;

		public override InputIntAxis X { get; }

		public override InputIntAxis Y { get; }
	}
}
