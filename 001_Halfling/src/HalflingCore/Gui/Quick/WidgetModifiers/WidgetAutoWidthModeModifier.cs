/*
 * Sets AutoWidthMode in a widget's AutoSize settings to the held AutoSizeMode. The height mode has
 * its own modifier.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Components;

  public sealed class WidgetAutoWidthModeModifier : BaseQuickWidgetModifier<Widget, AutoSizeMode, WidgetAutoWidthModeModifier>
  {
    public WidgetAutoWidthModeModifier(AutoSizeMode value)
      : base(value)
    { }

    protected override void Modify(Widget widget, AutoSizeMode value)
    {
      widget.AutoSize.AutoWidthMode = value;
    }
  }
}
