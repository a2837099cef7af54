/*
 * Mouse buttons with implicit values from zero: Left 0, Right 1, Middle 2.
 */
namespace Halfling.Input
{
	public enum MouseButton
	{
		Left,
		Right,
		Middle
	}
}
