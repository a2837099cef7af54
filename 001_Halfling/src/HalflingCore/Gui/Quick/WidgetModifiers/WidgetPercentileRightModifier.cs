/*
 * Writes the held float to a widget's PercentileRight property, which is separate from its plain
 * Right coordinate.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileRightModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileRightModifier>
  {
    public WidgetPercentileRightModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileRight = value;
    }
  }
}
