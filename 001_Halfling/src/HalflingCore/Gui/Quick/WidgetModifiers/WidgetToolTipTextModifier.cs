/*
 * Uses one string for both a widget's normal tooltip Text and its InputDisabledText, so both show
 * the same message.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetToolTipTextModifier : BaseQuickWidgetModifier<Widget, string, WidgetToolTipTextModifier>
  {
    public WidgetToolTipTextModifier(string value)
      : base(value)
    { }

    protected override void Modify(Widget widget, string value)
    {
      widget.ToolTips.Text = value;
      widget.ToolTips.InputDisabledText = value;
    }
  }
}
