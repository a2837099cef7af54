/*
 * Goes through the scroll bar's paddle to its rect controller and sets PaddlePixelSize there to
 * the held float value.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarPaddlePixelSize : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarPaddlePixelSize>
  {
    public ScrollBarPaddlePixelSize(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.Paddle.RectController.PaddlePixelSize = value;
    }
  }
}
