/*
 * Sets the background color of a label's text renderer to the held Color value and leaves the
 * renderer's other settings untouched.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Graphics;

  public sealed class LabelBackgroundColorModifier : BaseQuickWidgetModifier<Label, Color, LabelBackgroundColorModifier>
  {
    public LabelBackgroundColorModifier(Color value)
      : base(value)
    { }

    protected override void Modify(Label widget, Color value)
    {
      widget.TextRenderer.BackgroundColor = value;
    }
  }
}
