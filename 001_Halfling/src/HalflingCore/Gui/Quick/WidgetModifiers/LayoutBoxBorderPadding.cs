/*
 * Sets BorderPadding on a layout box's regular Children collection. Docked children keep their own
 * border padding, which a separate modifier sets.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class LayoutBoxBorderPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Borders, LayoutBoxBorderPadding>
  {
    public LayoutBoxBorderPadding(Borders value)
      : base(value)
    { }

    protected override void Modify(LayoutBox<Widget, Widget> widget, Borders value)
    {
      widget.Children.BorderPadding = value;
    }
  }
}
