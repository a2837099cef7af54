/*
 * Sets the horizontal alignment of a label's text renderer to the held HAlignment value when this
 * modifier is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Graphics.Text;

  public sealed class LabelHAlignmentModifier : BaseQuickWidgetModifier<Label, HAlignment, LabelHAlignmentModifier>
  {
    public LabelHAlignmentModifier(HAlignment value)
      : base(value)
    { }

    protected override void Modify(Label widget, HAlignment value)
    {
      widget.TextRenderer.HAlignment = value;
    }
  }
}
