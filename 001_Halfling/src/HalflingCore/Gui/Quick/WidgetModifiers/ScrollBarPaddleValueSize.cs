/*
 * Goes through the scroll bar's paddle to its rect controller and sets PaddleValueSize there to
 * the held float value.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarPaddleValueSize : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarPaddleValueSize>
  {
    public ScrollBarPaddleValueSize(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.Paddle.RectController.PaddleValueSize = value;
    }
  }
}
