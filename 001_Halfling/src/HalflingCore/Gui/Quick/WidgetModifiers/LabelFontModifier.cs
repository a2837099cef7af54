/*
 * Assigns the held DynamicFont to the Font property of a label's text renderer, replacing the
 * previous font on each application.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Graphics.Text;

  public sealed class LabelFontModifier : BaseQuickWidgetModifier<Label, DynamicFont, LabelFontModifier>
  {
    public LabelFontModifier(DynamicFont value)
      : base(value)
    { }

    protected override void Modify(Label widget, DynamicFont value)
    {
      widget.TextRenderer.Font = value;
    }
  }
}
