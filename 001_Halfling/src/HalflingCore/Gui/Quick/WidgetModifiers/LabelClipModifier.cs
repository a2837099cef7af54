/*
 * Writes the held bool to the Clip flag of a label's text renderer when this modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class LabelClipModifier : BaseQuickWidgetModifier<Label, bool, LabelClipModifier>
  {
    public LabelClipModifier(bool value)
      : base(value)
    { }

    protected override void Modify(Label widget, bool value)
    {
      widget.TextRenderer.Clip = value;
    }
  }
}
