/*
 * Supplies a tooltip's text, rectangle and widget status, and is told just before the tooltip is
 * displayed.
 */
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Status;

namespace Halfling.Gui.Components.ToolTips
{
	public interface IToolTipSource
	{
		ITextProvider TextProvider { get; }
		IRectProvider RectProvider { get; }
		IWidgetStatus Status { get; }
		void OnAboutToBeDisplayed();
	}
}
