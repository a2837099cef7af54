/*
 * Assigns the held string as the ValueTextFormat of a scroll bar's paddle, passing the string on
 * as given.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarValueTextFormatModifier : BaseQuickWidgetModifier<ScrollBar, string, ScrollBarValueTextFormatModifier>
  {
    public ScrollBarValueTextFormatModifier(string value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, string value)
    {
      widget.Paddle.ValueTextFormat = value;
    }
  }
}
