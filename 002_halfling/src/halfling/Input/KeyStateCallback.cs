/*
 * Declares an internal delegate type for methods that take a Key and return a bool.
 */
namespace Halfling.Input
{
	internal delegate bool KeyStateCallback(Key key);
}
