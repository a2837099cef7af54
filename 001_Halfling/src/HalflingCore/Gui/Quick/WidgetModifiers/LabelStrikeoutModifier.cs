/*
 * Toggles only the Strikeout bit of a label's FontStyle and keeps every other flag: Bold with true
 * becomes Bold|Strikeout, and false restores Bold.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using System.Drawing;

  public sealed class LabelStrikeoutModifier : BaseQuickWidgetModifier<Label, bool, LabelStrikeoutModifier>
  {
    public LabelStrikeoutModifier(bool value)
      : base(value)
    { }

    protected override void Modify(Label widget, bool value)
    {
      if (value) widget.TextRenderer.FontStyle |= FontStyle.Strikeout;
      else widget.TextRenderer.FontStyle &= ~FontStyle.Strikeout;
    }
  }
}
