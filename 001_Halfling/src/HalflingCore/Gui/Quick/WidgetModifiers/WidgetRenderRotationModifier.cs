/*
 * Sets the Rotation in a widget's RenderSettings to the held Angle each time this modifier is
 * applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetRenderRotationModifier : BaseQuickWidgetModifier<Widget, Angle, WidgetRenderRotationModifier>
  {
    public WidgetRenderRotationModifier(Angle value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Angle value)
    {
      widget.RenderSettings.Rotation = value;
    }
  }
}
