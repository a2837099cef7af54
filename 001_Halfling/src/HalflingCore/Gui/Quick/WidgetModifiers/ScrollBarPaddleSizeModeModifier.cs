/*
 * Sets PaddleSizeMode on the rect controller of a scroll bar's paddle, reached through
 * widget.Paddle.RectController, to the held value.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarPaddleSizeModeModifier : BaseQuickWidgetModifier<ScrollBar, PaddleSizeMode, ScrollBarPaddleSizeModeModifier>
  {
    public ScrollBarPaddleSizeModeModifier(PaddleSizeMode value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, PaddleSizeMode value)
    {
      widget.Paddle.RectController.PaddleSizeMode = value;
    }
  }
}
