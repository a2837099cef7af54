/*
 * Writes the held float to a widget's PercentileWidth property, which is separate from its plain
 * Width.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileWidthModifier>
  {
    public WidgetPercentileWidthModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileWidth = value;
    }
  }
}
