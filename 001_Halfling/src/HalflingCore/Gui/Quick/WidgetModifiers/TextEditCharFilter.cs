/*
 * Assigns the held CharFilter to any widget that implements ITextEditProperties, replacing its
 * previous character filter.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Gui.Components.Text;
  using Input;

  public sealed class TextEditCharFilter : BaseQuickWidgetModifier<ITextEditProperties, CharFilter, TextEditCharFilter>
  {
    public TextEditCharFilter(CharFilter value)
      : base(value)
    { }

    protected override void Modify(ITextEditProperties widget, CharFilter value)
    {
      widget.CharFilter = value;
    }
  }
}
