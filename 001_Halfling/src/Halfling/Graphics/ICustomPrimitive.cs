/*
 * Lets a type copy its data to or from a raw byte buffer through unsafe pointers.
 */
namespace Halfling.Graphics
{
	public interface ICustomPrimitive
	{
		unsafe void BlitTo(byte* dest);

		unsafe void BlitFrom(byte* source);
	}
}
