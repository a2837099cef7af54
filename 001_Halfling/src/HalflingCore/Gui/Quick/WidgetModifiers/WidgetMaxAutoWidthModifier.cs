/*
 * Sets the MaxWidth limit in a widget's AutoSize settings to the held float. It does not change
 * the widget's Width.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetMaxAutoWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetMaxAutoWidthModifier>
  {
    public WidgetMaxAutoWidthModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.AutoSize.MaxWidth = value;
    }
  }
}
