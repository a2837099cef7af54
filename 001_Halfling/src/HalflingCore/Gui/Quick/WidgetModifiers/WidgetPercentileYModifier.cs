/*
 * Writes the held float to a widget's PercentileY property, which is separate from its plain Y.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class WidgetPercentileYModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileYModifier>
  {
    public WidgetPercentileYModifier(float value)
      : base(value)
    { }

    protected override void Modify(Widget widget, float value)
    {
      widget.PercentileY = value;
    }
  }
}
