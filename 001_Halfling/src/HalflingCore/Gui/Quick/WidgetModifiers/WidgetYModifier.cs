/*
 * Sets a widget's Y coordinate to the held float value when applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetYModifier : BaseQuickWidgetModifier<Widget, float, WidgetYModifier>
  {
    public WidgetYModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Y = value;
    }
  }
}
