/*
 * Supplies horizontal divider bars as StaticWidgets, each built by Create from a static prototype
 * made on first read. The prototype is 6 high and keeps only the Center flag of its nine-slice.
 * Its center sprite is filled with CopyFrom from the top-edge sprite of the default WindowBox.
 */
using System;

namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// Uses the same StaticWidget class as VerticalDividerType but has its own Instance, so the
    /// manager's by-reference check never reuses a horizontal divider for a vertical one.
    /// </summary>
    public class HorizontalDividerType : IQuickWidgetType<StaticWidget>
    {
        // ========================================
        // Variables
        // ========================================
        private static StaticWidget p_defaultHorizontalDivider;

        // ========================================
        // Constructors
        // ========================================

        private HorizontalDividerType() { }

        // ========================================
        // Properties
        // ========================================

        public static StaticWidget DefaultHorizontalDivider
        {
            get
            {
                if (p_defaultHorizontalDivider == null)
                {
                    p_defaultHorizontalDivider = new StaticWidget(StaticWidget.Default);
                    p_defaultHorizontalDivider.Height = 6; // include horizontal padding at top and bottom
                    // Assigning Center replaces the flags inherited from StaticWidget.Default
                    // instead of adding to them.
                    p_defaultHorizontalDivider.NineSlice.Flags = NineSliceFlags.Center;
                    // WindowBox.Default is read only while the prototype is being built, that is,
                    // on the first read or after null is assigned.
                    p_defaultHorizontalDivider.NineSlice.CenterSprite.CopyFrom(WindowBox.Default.NineSlice.TopSprite);
                }
                return p_defaultHorizontalDivider;
            }
            set { p_defaultHorizontalDivider = value; }
        }

        // ========================================
        // Instance
        // ========================================

        public static readonly HorizontalDividerType Instance = new HorizontalDividerType();

        // ========================================
        // Methods
        // ========================================

        public StaticWidget Create()
        {
            return new StaticWidget(DefaultHorizontalDivider);
        }
    }
}
