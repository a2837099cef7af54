/*
 * Assigns the held Borders value as the padding of a label's text renderer, replacing the previous
 * padding entirely.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Geometry;

  public sealed class LabelPaddingModifier : BaseQuickWidgetModifier<Label, Borders, LabelPaddingModifier>
  {
    public LabelPaddingModifier(Borders value)
      : base(value)
    { }

    protected override void Modify(Label widget, Borders value)
    {
      widget.TextRenderer.Padding = value;
    }
  }
}
