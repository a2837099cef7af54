/*
 * Holds what a MultiInputAxis keeps: its manager, combine mode and float input axes.
 */
namespace Halfling.Input
{
	public partial class MultiInputAxis
	{
		#region Fields

		private readonly InputManager _im;
		private readonly AxisCombineMode _mode;
		private readonly IInputAxis<float>[] _inputs;

		#endregion
	}
}
