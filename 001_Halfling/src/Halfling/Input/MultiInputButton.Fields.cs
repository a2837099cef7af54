/*
 * Holds what a MultiInputButton keeps: its manager, combine mode and input buttons.
 */
namespace Halfling.Input
{
	public partial class MultiInputButton
	{
		#region Fields

		private readonly InputManager _im;
		private readonly ButtonCombineMode _mode;
		private readonly IInputButton[] _inputs;

		#endregion
	}
}
