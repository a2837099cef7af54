/*
 * Sets BorderPadding only on a layout box's DockedChildren collection and leaves the padding of
 * its ordinary Children collection unchanged.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class LayoutBoxDockedBorderPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Borders, LayoutBoxDockedBorderPadding>
  {
    public LayoutBoxDockedBorderPadding(Borders value)
      : base(value)
    { }

    protected override void Modify(LayoutBox<Widget, Widget> widget, Borders value)
    {
      widget.DockedChildren.BorderPadding = value;
    }
  }
}
