/*
 * Provides the single LayoutRegionType instance. Its Create builds a LayoutBox from a shared,
 * lazily built template. Unlike the fixed 100 by 100 layout box template, this one draws no
 * slices, spaces its children 2 by 2 and sizes itself to its content in both directions. Setting
 * the template to null makes the next read rebuild this default.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    using System;

    using Halfling.Geometry;
    using Halfling.Gui.Components;
    using Halfling.Gui.Components.Sizing;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.LayoutRegion(LayoutRegionType)"/>.
    /// </summary>
    public partial class LayoutRegionType
    {
        #region Constructor

        /// <summary>
        /// Private, so the instance made by the static constructor is the only one.
        /// </summary>
        private LayoutRegionType() { }

        static LayoutRegionType()
        {
            Instance = new LayoutRegionType();
        }

        #endregion
        #region DefaultLayoutRegion

        /// <summary>
        /// Gets or sets the <see cref="LayoutBox"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static LayoutBox DefaultLayoutRegion
        {
            get
            {
                if (p_defaultLayoutRegion == null)
                {
                    p_defaultLayoutRegion = new LayoutBox(LayoutBox.Default);
                    // With no slice flags set, the region draws no frame of its own.
                    p_defaultLayoutRegion.NineSlice.Flags = NineSliceFlags.None;
                    p_defaultLayoutRegion.Children.WidgetPadding = new Vector2D(2, 2);
                    // Width and height follow the children, so no fixed size is set here.
                    p_defaultLayoutRegion.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultLayoutRegion.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                }
                return p_defaultLayoutRegion;
            }
            set { p_defaultLayoutRegion = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="LayoutBox"/>.
        /// </summary>
        public LayoutBox<Widget, Widget> Create()
        {
            return new LayoutBox(DefaultLayoutRegion);
        }

        #endregion
    }
}
