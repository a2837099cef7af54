/*
 * Lets a tooltip source be attached to a display and cleared.
 */
namespace Halfling.Gui.Components.ToolTips
{
	public interface IToolTipDisplay
	{
		void SetToolTipSource(IToolTipSource source);
		void ClearToolTipSource(IToolTipSource currentSource);
	}
}
