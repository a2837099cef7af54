/*
 * Assigns the held Vector2D as a widget's Size, setting width and height in one assignment.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetSizeModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetSizeModifier>
  {
    public WidgetSizeModifier(Vector2D value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Vector2D value)
    {
      widget.Size = value;
    }
  }
}
