/*
 * Writes the held PaddleDirection to the rect controller of the scroll bar's paddle, not to the
 * scroll bar itself.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarPaddleDirectionModifier : BaseQuickWidgetModifier<ScrollBar, PaddleDirection, ScrollBarPaddleDirectionModifier>
  {
    public ScrollBarPaddleDirectionModifier(PaddleDirection value)
        : base(value)
    { }

    protected override void Modify(ScrollBar widget, PaddleDirection value)
    {
      widget.Paddle.RectController.PaddleDirection = value;
    }
  }
}
