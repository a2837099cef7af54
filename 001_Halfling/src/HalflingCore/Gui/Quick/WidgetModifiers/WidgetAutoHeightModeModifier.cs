/*
 * Sets AutoHeightMode in a widget's AutoSize settings to the held AutoSizeMode. The width mode has
 * its own modifier.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Components;

  public sealed class WidgetAutoHeightModeModifier : BaseQuickWidgetModifier<Widget, AutoSizeMode, WidgetAutoHeightModeModifier>
  {
    public WidgetAutoHeightModeModifier(AutoSizeMode value)
      : base(value)
    { }

    protected override void Modify(Widget widget, AutoSizeMode value)
    {
      widget.AutoSize.AutoHeightMode = value;
    }
  }
}
