/*
 * Gives NullInputButton a read-only reference to the InputManager it belongs to.
 */
namespace Halfling.Input.Null
{
	public partial class NullInputButton
	{
		#region Fields

		private readonly InputManager _im;

		#endregion
	}
}
