/*
 * Writes the held float to a widget's PercentileTop property, which is separate from its plain Top
 * coordinate.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileTopModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileTopModifier>
  {
    public WidgetPercentileTopModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileTop = value;
    }
  }
}
