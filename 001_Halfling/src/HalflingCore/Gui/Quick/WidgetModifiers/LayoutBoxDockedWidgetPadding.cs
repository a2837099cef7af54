/*
 * Assigns the held Vector2D as the WidgetPadding of a layout box's DockedChildren collection and
 * does not touch the regular Children collection.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class LayoutBoxDockedWidgetPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Vector2D, LayoutBoxDockedWidgetPadding>
  {
    public LayoutBoxDockedWidgetPadding(Vector2D value)
      : base(value)
    { }

    protected override void Modify(LayoutBox<Widget, Widget> widget, Vector2D value)
    {
      widget.DockedChildren.WidgetPadding = value;
    }
  }
}
