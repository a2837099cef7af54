/*
 * Writes the held bool to the XmlFormatting flag of a label's text renderer each time the modifier
 * is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class LabelXmlFormattingModifier : BaseQuickWidgetModifier<Label, bool, LabelXmlFormattingModifier>
  {
    public LabelXmlFormattingModifier(bool value)
      : base(value)
    { }

    protected override void Modify(Label widget, bool value)
    {
      widget.TextRenderer.XmlFormatting = value;
    }
  }
}
