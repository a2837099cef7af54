/*
 * Writes the held bool to ShowValueText on the scroll bar's paddle object rather than on the
 * scroll bar itself.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ScrollBarShowValueTextModifier : BaseQuickWidgetModifier<ScrollBar, bool, ScrollBarShowValueTextModifier>
  {
    public ScrollBarShowValueTextModifier(bool value)
      : base(value)
    { }

    protected override void Modify(ScrollBar widget, bool value)
    {
      widget.Paddle.ShowValueText = value;
    }
  }
}
