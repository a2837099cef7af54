/*
 * Assigns the held Rect to a widget's PercentileRect property, which is separate from its plain
 * Rect.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetPercentileRectModifier : BaseQuickWidgetModifier<Widget, Rect, WidgetPercentileRectModifier>
  {
    public WidgetPercentileRectModifier(Rect value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Rect value)
    {
      widget.PercentileRect = value;
    }
  }
}
