/*
 * Assigns the held Rect to a widget's Rect property, replacing its previous rectangle.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetRectModifier : BaseQuickWidgetModifier<Widget, Rect, WidgetRectModifier>
  {
    public WidgetRectModifier(Rect value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Rect value)
    {
      widget.Rect = value;
    }
  }
}
