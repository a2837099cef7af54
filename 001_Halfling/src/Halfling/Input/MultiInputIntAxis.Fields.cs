/*
 * Holds what a MultiInputIntAxis keeps: its manager, combine mode and integer input axes.
 */
namespace Halfling.Input
{
	public partial class MultiInputIntAxis
	{
		#region Fields

		private readonly InputManager _im;
		private readonly AxisCombineMode _mode;
		private readonly IInputAxis<int>[] _inputs;

		#endregion
	}
}
