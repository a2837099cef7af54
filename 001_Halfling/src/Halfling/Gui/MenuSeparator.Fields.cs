/*
 * Adds a static p_default field shared by all MenuSeparator instances.
 */
namespace Halfling.Gui
{
	public partial class MenuSeparator
	{
		private static MenuSeparator p_default;
	}
}
