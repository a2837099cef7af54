/*
 * Sets a scroll bar's PageSize to the held float value when the modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarPageSizeModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarPageSizeModifier>
  {
    public ScrollBarPageSizeModifier(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.PageSize = value;
    }
  }
}
