/*
 * Sets the float a progress bar uses as its EmptyValue. FullValue, the other end of its range, is
 * set by a separate modifier.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ProgressBarEmptyValueModifier : BaseQuickWidgetModifier<ProgressBar, float, ProgressBarEmptyValueModifier>
  {
    public ProgressBarEmptyValueModifier(float value)
      : base(value)
    { }

    protected override void Modify(ProgressBar widget, float value)
    {
      widget.EmptyValue = value;
    }
  }
}
