/*
 * Sets a widget's Width to the held float value when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetWidthModifier>
  {
    public WidgetWidthModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Width = value;
    }
  }
}
