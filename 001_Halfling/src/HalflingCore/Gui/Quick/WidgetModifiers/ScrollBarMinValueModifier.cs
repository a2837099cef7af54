/*
 * Sets MinValue, the lower end of a scroll bar's range, to the held float value.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarMinValueModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarMinValueModifier>
  {
    public ScrollBarMinValueModifier(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.MinValue = value;
    }
  }
}
