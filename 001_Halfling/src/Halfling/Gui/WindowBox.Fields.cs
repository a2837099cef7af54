/*
 * Adds one static field of its own type to the WindowBox class.
 */
namespace Halfling.Gui
{
	public partial class WindowBox
	{
		/// <summary>
		/// Null until assigned, and shared by the whole class rather than held per instance.
		/// </summary>
		private static WindowBox p_default;
	}
}
