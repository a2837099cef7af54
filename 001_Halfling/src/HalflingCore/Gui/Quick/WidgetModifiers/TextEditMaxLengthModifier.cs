/*
 * Writes the held int as MaxTextLength on any widget that implements ITextEditProperties, whatever
 * its concrete widget type is.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Gui.Components.Text;

  public sealed class TextEditMaxLengthModifier : BaseQuickWidgetModifier<ITextEditProperties, int, TextEditMaxLengthModifier>
  {
    public TextEditMaxLengthModifier(int value)
      : base(value)
    { }

    protected override void Modify(ITextEditProperties widget, int value)
    {
      widget.MaxTextLength = value;
    }
  }
}
