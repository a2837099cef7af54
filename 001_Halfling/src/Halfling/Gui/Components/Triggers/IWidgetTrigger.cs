/*
 * A trigger that is notified when attached to or detached from a widget, and can be cloned.
 */
namespace Halfling.Gui.Components.Triggers
{
	public interface IWidgetTrigger
	{
		void OnAttached(Widget widget);
		void OnDetached(Widget widget);

		IWidgetTrigger Clone();
	}
}
