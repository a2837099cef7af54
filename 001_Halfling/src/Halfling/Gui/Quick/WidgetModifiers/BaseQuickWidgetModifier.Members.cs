namespace Halfling.Gui.Quick.WidgetModifiers
{
	// State and the abstract modify step of the modifier base whose members are in
	// Source/Halfling/Gui/Quick/WidgetModifiers/BaseQuickWidgetModifier.cs.
	public abstract partial class BaseQuickWidgetModifier<TWidget, TValue, TConcreteClass>
	{
		private readonly TValue _value;

		/// <summary>Applies the value to the widget.</summary>
		protected abstract void Modify(TWidget widget, TValue value);
	}
}
