/*
 * Two modifiers that set the EmptyValue and FullValue of a ProgressBar, each writing the float it
 * receives unchanged to that one property.
 */
using Halfling.Gui.Components;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class ProgressBarEmptyValueModifier : BaseQuickWidgetModifier<ProgressBar, float, ProgressBarEmptyValueModifier>
    {
        public ProgressBarEmptyValueModifier(float value) : base(value)
        {

        }
        protected override void Modify(ProgressBar widget, float value)
        {
            // The float is not compared with FullValue here, so this code rejects neither order of
            // the two values.
            widget.EmptyValue = value;
        }
    }
    public sealed class ProgressBarFullvalueModifier : BaseQuickWidgetModifier<ProgressBar, float, ProgressBarFullvalueModifier>
    {
        public ProgressBarFullvalueModifier(float value) : base(value)
        {

        }
        protected override void Modify(ProgressBar widget, float value)
        {
            widget.FullValue = value;
        }
    }
}
