using System;
using Halfling.Core;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Utilities;
using Halfling.Geometry;
using Halfling.Gui.Drawing;
using Halfling.Collections;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    /// <summary>
    /// A widget modifier that sets the NineSlice-flags on a StaticWidget.
    /// </summary>
    public sealed class StaticWidgetNineSliceFlagsModifier
        : BaseQuickWidgetModifier<StaticWidget, NineSliceFlags, StaticWidgetNineSliceFlagsModifier>
    {
        // ========================================
        // Constructors
        // ========================================

        /// <summary>
        /// Constructs a StaticWidgetNineSliceFlagsModifier.
        /// </summary>
        /// <param name="value">The NineSlice-flags to set.</param>
        public StaticWidgetNineSliceFlagsModifier(NineSliceFlags value)
            : base(value)
        {
        }

        // ========================================
        // Methods
        // ========================================

        /// <summary>
        /// Sets the NineSlice-flags on a StaticWidget.
        /// </summary>
        /// <param name="widget">The StaticWidget to modify.</param>
        /// <param name="value">The NineSlice-flags to set.</param>
        protected override void Modify(StaticWidget widget, NineSliceFlags value)
        {
            widget.NineSlice.Flags = value;
        }
    }
}
