/*
 * Sets a scroll bar's Interval to the held float value when the modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarIntervalModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarIntervalModifier>
  {
    public ScrollBarIntervalModifier(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.Interval = value;
    }
  }
}
