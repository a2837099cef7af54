/*
 * Writes the held bool to a widget's WidgetInputEnabled property each time this modifier is
 * applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetInputEnabledModifier : BaseQuickWidgetModifier<Widget, bool, WidgetInputEnabledModifier>
  {
    public WidgetInputEnabledModifier(bool value)
      : base(value)
    { }

    protected override void Modify(Widget widget, bool value)
    {
      widget.WidgetInputEnabled = value;
    }
  }
}
