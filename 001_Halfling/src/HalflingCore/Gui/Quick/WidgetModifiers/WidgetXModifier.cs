/*
 * Sets a widget's X coordinate to the held float value when applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetXModifier : BaseQuickWidgetModifier<Widget, float, WidgetXModifier>
  {
    public WidgetXModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.X = value;
    }
  }
}
