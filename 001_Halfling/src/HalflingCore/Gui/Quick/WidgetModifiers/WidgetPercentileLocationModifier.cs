/*
 * Assigns the held Vector2D to a widget's PercentileLocation, setting both percentile coordinates
 * in one assignment.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetPercentileLocationModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetPercentileLocationModifier>
  {
    public WidgetPercentileLocationModifier(Vector2D value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Vector2D value)
    {
      widget.PercentileLocation = value;
    }
  }
}
