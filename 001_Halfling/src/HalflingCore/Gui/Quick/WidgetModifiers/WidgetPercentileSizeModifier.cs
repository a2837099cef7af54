/*
 * Assigns the held Vector2D to a widget's PercentileSize property, which is separate from its
 * plain Size.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetPercentileSizeModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetPercentileSizeModifier>
  {
    public WidgetPercentileSizeModifier(Vector2D value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Vector2D value)
    {
      widget.PercentileSize = value;
    }
  }
}
