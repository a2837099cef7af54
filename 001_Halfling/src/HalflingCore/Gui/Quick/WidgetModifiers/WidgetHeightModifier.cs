/*
 * Sets a widget's Height to the held float value when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetHeightModifier>
  {
    public WidgetHeightModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.Height = value;
    }
  }
}
