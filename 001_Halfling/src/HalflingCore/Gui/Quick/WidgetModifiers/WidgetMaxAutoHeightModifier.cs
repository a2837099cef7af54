/*
 * Sets the MaxHeight limit in a widget's AutoSize settings to the held float. It does not change
 * the widget's Height.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetMaxAutoHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetMaxAutoHeightModifier>
  {
    public WidgetMaxAutoHeightModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.AutoSize.MaxHeight = value;
    }
  }
}
