/*
 * Sets a widget's Left coordinate to the held float value when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetLeftModifier : BaseQuickWidgetModifier<Widget, float, WidgetLeftModifier>
  {
    public WidgetLeftModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Left = value;
    }
  }
}
