/*
 * Sets a widget's Top coordinate to the held float value when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetTopModifier : BaseQuickWidgetModifier<Widget, float, WidgetTopModifier>
  {
    public WidgetTopModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Top = value;
    }
  }
}
