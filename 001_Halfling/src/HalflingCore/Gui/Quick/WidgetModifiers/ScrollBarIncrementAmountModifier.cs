/*
 * Writes the held float to a scroll bar's IncrementAmount property each time this modifier is
 * applied to it.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarIncrementAmountModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarIncrementAmountModifier>
  {
    public ScrollBarIncrementAmountModifier(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.IncrementAmount = value;
    }
  }
}
