/*
 * Writes the held float to a widget's PercentileBottom property, which is separate from its plain
 * Bottom coordinate.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileBottomModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileBottomModifier>
  {
    public WidgetPercentileBottomModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileBottom = value;
    }
  }
}
