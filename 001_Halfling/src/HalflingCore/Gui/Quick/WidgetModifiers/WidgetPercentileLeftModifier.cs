/*
 * Writes the held float to a widget's PercentileLeft property, which is separate from its plain
 * Left coordinate.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileLeftModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileLeftModifier>
  {
    public WidgetPercentileLeftModifier(float value) : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileLeft = value;
    }
  }
}
