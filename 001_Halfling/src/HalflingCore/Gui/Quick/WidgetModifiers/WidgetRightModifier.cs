/*
 * Sets a widget's Right coordinate to the held float value when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetRightModifier : BaseQuickWidgetModifier<Widget, float, WidgetRightModifier>
  {
    public WidgetRightModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Right = value;
    }
  }
}
