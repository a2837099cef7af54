/*
 * Adds one static ToolTipLabel field to the partial ToolTipLabel class.
 */
namespace Halfling.Gui
{
	public partial class ToolTipLabel
	{
		/// <summary>
		/// Static, so a single value is shared across all ToolTipLabel instances.
		/// </summary>
		private static ToolTipLabel p_default;
	}
}
