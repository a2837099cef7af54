/*
 * Sets only ShowHorizontal on a scroll box's scroll bar controller and leaves the vertical show
 * mode as it was.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBoxShowHorizontalModifier : BaseQuickWidgetModifier<ScrollBox<Widget>, ScrollBarShowMode, ScrollBoxShowHorizontalModifier>
  {
    public ScrollBoxShowHorizontalModifier(ScrollBarShowMode value)
      : base(value)
    { }

    protected override void Modify(ScrollBox<Widget> widget, ScrollBarShowMode value)
    {
      widget.ScrollBarController.ShowHorizontal = value;
    }
  }
}
