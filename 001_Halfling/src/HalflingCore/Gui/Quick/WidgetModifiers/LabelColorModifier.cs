/*
 * Assigns the held Color to the Color of a label's text renderer, replacing whatever color the
 * renderer had before.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Graphics;

  public sealed class LabelColorModifier : BaseQuickWidgetModifier<Label, Color, LabelColorModifier>
  {
    public LabelColorModifier(Color value)
      : base(value)
    { }

    protected override void Modify(Label widget, Color value)
    {
      widget.TextRenderer.Color = value;
    }
  }
}
