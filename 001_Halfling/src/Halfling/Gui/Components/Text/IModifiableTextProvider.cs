/*
 * Makes the text provider writable by redeclaring Text with a setter.
 */
namespace Halfling.Gui.Components.Text
{
	public interface IModifiableTextProvider : ITextProvider
	{
		new string Text
		{
			get;
			set;
		}
	}
}
