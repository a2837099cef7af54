/*
 * Sets MaxValue, the upper end of a scroll bar's range, to the held float value.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarMaxValueModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarMaxValueModifier>
  {
    public ScrollBarMaxValueModifier(float value)
        : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.MaxValue = value;
    }
  }
}
