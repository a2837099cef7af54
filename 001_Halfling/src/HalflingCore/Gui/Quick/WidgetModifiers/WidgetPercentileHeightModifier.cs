/*
 * Writes the held float to a widget's PercentileHeight property, which is separate from its plain
 * Height.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileHeightModifier>
  {
    public WidgetPercentileHeightModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileHeight = value;
    }
  }
}
