/*
 * Sets only ShowVertical on a scroll box's scroll bar controller and leaves the horizontal show
 * mode unchanged.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBoxShowVerticalModifier : BaseQuickWidgetModifier<ScrollBox<Widget>, ScrollBarShowMode, ScrollBoxShowVerticalModifier>
  {
    public ScrollBoxShowVerticalModifier(ScrollBarShowMode value)
      : base(value)
    { }

    protected override void Modify(ScrollBox<Widget> widget, ScrollBarShowMode value)
    {
      widget.ScrollBarController.ShowVertical = value;
    }
  }
}
