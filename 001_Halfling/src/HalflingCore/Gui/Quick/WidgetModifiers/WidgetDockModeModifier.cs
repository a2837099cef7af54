/*
 * Assigns the held DockMode to the widget's DockMode property each time this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetDockModeModifier : BaseQuickWidgetModifier<Widget, DockMode, WidgetDockModeModifier>
  {
    public WidgetDockModeModifier(DockMode value)
      : base(value)
    { }

    protected override void Modify(Widget widget, DockMode value)
    {
      widget.DockMode = value;
    }
  }
}
