/*
 * Sets a progress bar's FullValue to the held float. EmptyValue, the other end of its range, is
 * set by its own modifier.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ProgressBarFullvalueModifier : BaseQuickWidgetModifier<ProgressBar, float, ProgressBarFullvalueModifier>
  {
    public ProgressBarFullvalueModifier(float value)
      : base(value)
    { }

    protected override void Modify(ProgressBar widget, float value)
    {
      widget.FullValue = value;
    }
  }
}
