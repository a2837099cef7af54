/*
 * Typed widget modifier; contravariance lets base-widget modifiers apply to derived widgets.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
	public interface IQuickWidgetModifier<in TWidget> : IQuickWidgetModifier where TWidget : class
	{
		void Modify(TWidget widget);
	}
}
