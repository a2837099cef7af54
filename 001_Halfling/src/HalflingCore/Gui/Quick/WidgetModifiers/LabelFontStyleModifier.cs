/*
 * Replaces the whole FontStyle of a label's text renderer with the held System.Drawing FontStyle,
 * so any flag missing from the value is cleared.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using System.Drawing;

  public sealed class LabelFontStyleModifier : BaseQuickWidgetModifier<Label, FontStyle, LabelFontStyleModifier>
  {
    public LabelFontStyleModifier(FontStyle value)
      : base(value)
    { }

    protected override void Modify(Label widget, FontStyle value)
    {
      widget.TextRenderer.FontStyle = value;
    }
  }
}
