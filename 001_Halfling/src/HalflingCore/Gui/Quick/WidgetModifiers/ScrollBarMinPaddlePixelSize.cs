/*
 * Goes through the scroll bar's paddle to its rect controller and sets MinPaddlePixelSize there to
 * the held float.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarMinPaddlePixelSize : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarMinPaddlePixelSize>
  {
    public ScrollBarMinPaddlePixelSize(float value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, float value)
    {
      widget.Paddle.RectController.MinPaddlePixelSize = value;
    }
  }
}
