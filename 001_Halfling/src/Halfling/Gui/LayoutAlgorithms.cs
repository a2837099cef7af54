/*
 * Exposes ready-made layout algorithm instances as static read-only fields, so callers pick one by
 * name instead of constructing LayoutStretchAlgorithm, LayoutTileAlgorithm or
 * LayoutCenterAlgorithm themselves. Each field is built once, before it is first read, and every
 * caller that reads it gets that same instance, so any state such an instance keeps would be
 * shared by all boxes using it. The fields here form three families. The tile and center families
 * each appear twice: once with false as the second constructor argument and once, in the fields
 * whose names end in Wrap, with true.
 */
namespace Halfling.Gui
{
    using Halfling.Gui.Components.Children;
    using Halfling.Gui.Layout;

    public static partial class LayoutAlgorithms
    {
        // Stretch Algorithms
        public static readonly ILayoutAlgorithm StretchTopToBottom
                    = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.TopToBottom);
        /// <summary>
        /// The four stretch fields differ only in the LayoutDirection they pass and set nothing
        /// else, so StretchBottomToTop is the same kind of object as StretchTopToBottom with only
        /// the direction value changed.
        /// </summary>
        public static readonly ILayoutAlgorithm StretchBottomToTop
                    = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.BottomToTop);
        public static readonly ILayoutAlgorithm StretchLeftToRight
                    = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.LeftToRight);
        public static readonly ILayoutAlgorithm StretchRightToLeft
                    = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.RightToLeft);

        // Tile Algorithms
        public static readonly ILayoutAlgorithm TileTopLeftHorizontal
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftHorizontal, false);
        /// <summary>
        /// Each tile direction pairs a starting corner with a primary axis, and these eight
        /// non-Wrap fields cover every corner with both axes, all passing false as the second
        /// argument.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopLeftVertical
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftVertical, false);
        public static readonly ILayoutAlgorithm TileTopRightHorizontal
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightHorizontal, false);
        public static readonly ILayoutAlgorithm TileTopRightVertical
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightVertical, false);
        public static readonly ILayoutAlgorithm TileBottomLeftHorizontal
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftHorizontal, false);
        public static readonly ILayoutAlgorithm TileBottomLeftVertical
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftVertical, false);
        public static readonly ILayoutAlgorithm TileBottomRightHorizontal
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightHorizontal, false);
        public static readonly ILayoutAlgorithm TileBottomRightVertical
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightVertical, false);

        /// <summary>
        /// These eight repeat the directions of the eight fields above in the same order and differ
        /// from them only in passing true; if one group's directions change, change the other too
        /// so each Wrap name still matches its non-Wrap partner.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopLeftHorizontalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftHorizontal, true);
        public static readonly ILayoutAlgorithm TileTopLeftVerticalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftVertical, true);
        public static readonly ILayoutAlgorithm TileTopRightHorizontalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightHorizontal, true);
        public static readonly ILayoutAlgorithm TileTopRightVerticalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightVertical, true);
        public static readonly ILayoutAlgorithm TileBottomLeftHorizontalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftHorizontal, true);
        public static readonly ILayoutAlgorithm TileBottomLeftVerticalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftVertical, true);
        public static readonly ILayoutAlgorithm TileBottomRightHorizontalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightHorizontal, true);
        public static readonly ILayoutAlgorithm TileBottomRightVerticalWrap
                    = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightVertical, true);

        // Center Algorithms
        public static readonly ILayoutAlgorithm CenterMiddleByRow
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, false);
        /// <summary>
        /// The center fields take a LayoutArrangement instead of a direction; MiddleByRow and
        /// MiddleByColumn are the two that name an axis, while the other four name a side.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterMiddleByColumn
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByColumn, false);
        public static readonly ILayoutAlgorithm CenterLeft
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Left, false);
        public static readonly ILayoutAlgorithm CenterRight
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Right, false);
        public static readonly ILayoutAlgorithm CenterTop
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Top, false);
        public static readonly ILayoutAlgorithm CenterBottom
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Bottom, false);

        /// <summary>
        /// These are the same six arrangements with true as the second argument, matching the
        /// center fields above one for one.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterMiddleByRowWrap
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, true);
        public static readonly ILayoutAlgorithm CenterMiddleByColumnWrap
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByColumn, true);
        public static readonly ILayoutAlgorithm CenterLeftWrap
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Left, true);
        public static readonly ILayoutAlgorithm CenterRightWrap
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Right, true);
        public static readonly ILayoutAlgorithm CenterTopWrap
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Top, true);
        public static readonly ILayoutAlgorithm CenterBottomWrap
                    = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Bottom, true);
    }
}
