/*
 * Holds the state of the simple inputs: each button and single axis keeps a current field beside a
 * second one of the same type, and each two-axis type is built from two simple single axes.
 */
namespace Halfling.Input
{
	public partial class SimpleInputButton
	{
		private readonly InputManager _im;
		private bool _isDown;
		private bool _wasDown;
	}

	public partial class SimpleInputAxis
	{
		private readonly InputManager _im;
		private float _value;
		private float _prevValue;
	}

	public partial class SimpleInputIntAxis
	{
		private readonly InputManager _im;
		private int _value;
		private int _prevValue;
	}

	public partial class SimpleInput2Axis
	{
		private readonly InputManager _im;
		/// <summary>
		/// Both axes are read-only, so the pair always uses the same two axis objects.
		/// </summary>
		private readonly SimpleInputAxis _x;
		private readonly SimpleInputAxis _y;
	}
}

namespace Halfling.Input
{
	public partial class SimpleInputInt2Axis
	{
		private readonly InputManager _im;
		private readonly SimpleInputIntAxis _x;
		private readonly SimpleInputIntAxis _y;
	}
}
