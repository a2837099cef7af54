/*
 * Sets the nine-slice flags of a StaticWidget by writing the NineSliceFlags value unchanged to
 * widget.NineSlice.Flags.
 */
using Halfling.Gui.Components;
using Halfling.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class StaticWidgetNineSliceFlagsModifier : BaseQuickWidgetModifier<StaticWidget, NineSliceFlags, StaticWidgetNineSliceFlagsModifier>
    {
        public StaticWidgetNineSliceFlagsModifier(NineSliceFlags value) : base(value)
        {

        }
        protected override void Modify(StaticWidget widget, NineSliceFlags value)
        {
            widget.NineSlice.Flags = value;
        }
    }
}
