/*
 * Writes the held Vector2D to the Anchor of a widget's AutoSize settings, not to the widget's own
 * anchor rect.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class WidgetAutoSizeAnchorModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetAutoSizeAnchorModifier>
  {
    public WidgetAutoSizeAnchorModifier(Vector2D value)
      : base(value)
    { }

    protected override void Modify(Widget widget, Vector2D value)
    {
      widget.AutoSize.Anchor = value;
    }
  }
}
