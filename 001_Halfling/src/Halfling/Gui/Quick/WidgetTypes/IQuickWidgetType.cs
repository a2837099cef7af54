/*
 * Widget factory; covariance lets a derived widget type be used where a base widget type is
 * expected.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	public interface IQuickWidgetType<out TWidget> where TWidget : Widget
	{
		TWidget Create();
	}
}
