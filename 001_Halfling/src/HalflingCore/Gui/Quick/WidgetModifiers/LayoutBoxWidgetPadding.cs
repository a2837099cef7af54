/*
 * Assigns the held Vector2D as the WidgetPadding of a layout box's regular Children collection,
 * which is separate from the docked children's padding.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class LayoutBoxWidgetPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Vector2D, LayoutBoxWidgetPadding>
  {
    public LayoutBoxWidgetPadding(Vector2D value)
      : base(value)
    { }

    protected override void Modify(LayoutBox<Widget, Widget> widget, Vector2D value)
    {
      widget.Children.WidgetPadding = value;
    }
  }
}
