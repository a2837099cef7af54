/*
 * Writes the held float to a widget's PercentileX property, which is separate from its plain X.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileXModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileXModifier>
  {
    public WidgetPercentileXModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileX = value;
    }
  }
}
