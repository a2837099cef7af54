/*
 * Gives each of the manager's private null button and axis types a read-only manager reference and
 * the ID it was made for.
 */
namespace Halfling.Input.Null
{
	public partial class NullInputManager
	{
		private partial class NullInputButton
		{
			private readonly InputManager _im;
			private readonly InputButtonID _id;
		}

		private partial class NullInputAxis
		{
			private readonly InputManager _im;
			private readonly InputAxisID _id;
		}

		private partial class NullInputIntAxis
		{
			private readonly InputManager _im;
			private readonly InputIntAxisID _id;
		}
	}
}
