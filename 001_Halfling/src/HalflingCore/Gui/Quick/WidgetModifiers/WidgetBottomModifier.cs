/*
 * Sets a widget's Bottom coordinate to the held float value when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetBottomModifier : BaseQuickWidgetModifier<Widget, float, WidgetBottomModifier>
  {
    public WidgetBottomModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Bottom = value;
    }
  }
}
