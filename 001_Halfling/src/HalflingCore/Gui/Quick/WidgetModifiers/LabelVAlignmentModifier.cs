/*
 * Sets the vertical alignment of a label's text renderer to the held VAlignment value when this
 * modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Graphics.Text;

  public sealed class LabelVAlignmentModifier : BaseQuickWidgetModifier<Label, VAlignment, LabelVAlignmentModifier>
  {
    public LabelVAlignmentModifier(VAlignment value)
      : base(value)
    { }

    protected override void Modify(Label widget, VAlignment value)
    {
      widget.TextRenderer.VAlignment = value;
    }
  }
}
