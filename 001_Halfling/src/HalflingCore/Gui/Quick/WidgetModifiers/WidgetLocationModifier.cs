/*
 * Assigns the held Vector2D as a widget's Location, setting both coordinates in one assignment.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetLocationModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetLocationModifier>
  {
    public WidgetLocationModifier(Vector2D value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Vector2D value)
    {
      widget.Location = value;
    }
  }
}
