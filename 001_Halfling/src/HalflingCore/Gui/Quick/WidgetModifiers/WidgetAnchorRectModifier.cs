/*
 * Assigns the held Rect to a widget's AnchorRect property, replacing the previous anchor
 * rectangle.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetAnchorRectModifier : BaseQuickWidgetModifier<Widget, Rect, WidgetAnchorRectModifier>
  {
    public WidgetAnchorRectModifier(Rect value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Rect value)
    {
      widget.AnchorRect = value;
    }
  }
}
