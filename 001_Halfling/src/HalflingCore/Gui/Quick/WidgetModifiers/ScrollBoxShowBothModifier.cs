/*
 * Applies one ScrollBarShowMode to both axes of a scroll box's scroll bar controller, setting
 * horizontal first and then vertical.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBoxShowBothModifier : BaseQuickWidgetModifier<ScrollBox<Widget>, ScrollBarShowMode, ScrollBoxShowBothModifier>
  {
    public ScrollBoxShowBothModifier(ScrollBarShowMode value)
      : base(value)
    { }

    protected override void Modify(ScrollBox<Widget> widget, ScrollBarShowMode value)
    {
      widget.ScrollBarController.ShowHorizontal = value;
      widget.ScrollBarController.ShowVertical = value;
    }
  }
}
