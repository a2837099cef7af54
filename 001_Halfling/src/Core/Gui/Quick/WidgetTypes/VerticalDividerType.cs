/*
 * Supplies vertical divider bars as StaticWidgets, each built by Create from a static prototype
 * made on first read. The prototype is 6 wide and keeps only the Center flag of its nine-slice.
 * Its center sprite is filled with CopyFrom from the left-edge sprite of the default WindowBox.
 */
using System;

namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// Shares the StaticWidget class with HorizontalDividerType but has its own Instance, so a
    /// vertical divider is never reused for a horizontal declaration.
    /// </summary>
    public class VerticalDividerType : IQuickWidgetType<StaticWidget>
    {
        // ========================================
        // Variables
        // ========================================
        private static StaticWidget p_defaultVerticalDivider;

        // ========================================
        // Constructors
        // ========================================

        private VerticalDividerType() { }

        // ========================================
        // Properties
        // ========================================

        public static StaticWidget DefaultVerticalDivider
        {
            get
            {
                if (p_defaultVerticalDivider == null)
                {
                    p_defaultVerticalDivider = new StaticWidget(StaticWidget.Default);
                    p_defaultVerticalDivider.Width = 6; // include vertical padding at left and right
                    // Assigning Center replaces the flags inherited from StaticWidget.Default
                    // rather than adding to them.
                    p_defaultVerticalDivider.NineSlice.Flags = NineSliceFlags.Center;
                    // WindowBox.Default is consulted only while the prototype is being built, on
                    // the first read or after null is assigned.
                    p_defaultVerticalDivider.NineSlice.CenterSprite.CopyFrom(WindowBox.Default.NineSlice.LeftSprite);
                }
                return p_defaultVerticalDivider;
            }
            set { p_defaultVerticalDivider = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly VerticalDividerType Instance = new VerticalDividerType();

        // ========================================
        // Methods
        // ========================================

        public StaticWidget Create()
        {
            return new StaticWidget(DefaultVerticalDivider);
        }
    }
}
