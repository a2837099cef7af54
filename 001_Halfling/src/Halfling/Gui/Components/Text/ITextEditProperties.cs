/*
 * Exposes adjustable limits on text input: a maximum length and a character filter.
 */
using Halfling.Input;

namespace Halfling.Gui.Components.Text
{
	public interface ITextEditProperties
	{
		int MaxTextLength
		{
			get;
			set;
		}

		CharFilter CharFilter
		{
			get;
			set;
		}
	}
}
