/*
 * Sets the ColorScale in a widget's RenderSettings to the held Color, which is separate from any
 * label text color.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Graphics;

  public sealed class WidgetRenderColorScaleModifier : BaseQuickWidgetModifier<Widget, Color, WidgetRenderColorScaleModifier>
  {
    public WidgetRenderColorScaleModifier(Color value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Color value)
    {
      widget.RenderSettings.ColorScale = value;
    }
  }
}
