/*
 * Supplies layout regions, which are LayoutBoxes built by Create from a static prototype made on
 * first read. Compared with LayoutBoxType's prototype, this one replaces the nine-slice flags with
 * None, sets widget padding to 2 by 2, and enables auto width and height instead of setting a
 * fixed size.
 */
using System;

namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The widget type of a quickly created layout region.
    /// </summary>
    public class LayoutRegionType : IQuickWidgetType<LayoutBox<Widget, Widget>>
    {
        // ========================================
        // Variables
        // ========================================
        private static LayoutBox p_defaultLayoutRegion;

        // ========================================
        // Constructors
        // ========================================

        private LayoutRegionType() { }

        // ========================================
        // Properties
        // ========================================

        public static LayoutBox DefaultLayoutRegion
        {
            get
            {
                if (p_defaultLayoutRegion == null)
                {
                    p_defaultLayoutRegion = new LayoutBox(LayoutBox.Default);
                    // Assigning None replaces the flags inherited from LayoutBox.Default rather
                    // than clearing only some of them.
                    p_defaultLayoutRegion.NineSlice.Flags = NineSliceFlags.None;
                    p_defaultLayoutRegion.Children.WidgetPadding = new Geometry.Vector2D(2, 2);
                    // With both auto-size modes enabled and no Width or Height set, the region's
                    // size is left to the auto-size component.
                    p_defaultLayoutRegion.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultLayoutRegion.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                }
                return p_defaultLayoutRegion;
            }
            set { p_defaultLayoutRegion = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly LayoutRegionType Instance = new LayoutRegionType();

        // ========================================
        // Methods
        // ========================================

        public LayoutBox<Widget, Widget> Create()
        {
            // This Instance differs from LayoutBoxType.Instance, so the manager never reuses a
            // region for a declared LayoutBox, even though both Create methods return the same
            // class.
            return new LayoutBox(DefaultLayoutRegion);
        }
    }
}
