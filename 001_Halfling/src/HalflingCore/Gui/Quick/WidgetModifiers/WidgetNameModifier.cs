/*
 * Assigns the held string to a widget's Name property when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetNameModifier : BaseQuickWidgetModifier<Widget, string, WidgetNameModifier>
  {
    public WidgetNameModifier(string value)
      : base(value)
    { }

    protected override void Modify(Widget widget, string value)
    {
      widget.Name = value;
    }
  }
}
