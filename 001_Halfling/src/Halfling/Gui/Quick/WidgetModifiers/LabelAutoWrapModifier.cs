/*
 * Sets whether a label's text renderer auto-wraps, using the boolean value passed to the shared
 * modifier base.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class LabelAutoWrapModifier : BaseQuickWidgetModifier<Label, bool, LabelAutoWrapModifier>
  {
    public LabelAutoWrapModifier(bool value)
        : base(value)
    { }

    protected override void Modify(Label widget, bool value)
    {
      widget.TextRenderer.AutoWrap = value;
    }
  }
}
