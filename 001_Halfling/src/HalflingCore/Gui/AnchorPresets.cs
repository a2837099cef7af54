/*
 * Named anchor presets given as rectangles in normalized parent units. Point presets set only the
 * first two components, to 0, 0.5 or 1, and leave the last two at zero. Stretch presets put a 1 in
 * the third or fourth component to span a whole axis.
 */
namespace Halfling.Gui
{
    using Halfling.Geometry;

    public static class AnchorPresets
    {
        public static readonly Rect TopLeft = new Rect(0, 0, 0, 0);
        public static readonly Rect TopCenter = new Rect(0.5f, 0, 0, 0);
        public static readonly Rect TopRight = new Rect(1, 0, 0, 0);
        public static readonly Rect LeftCenter = new Rect(0, 0.5f, 0, 0);
        public static readonly Rect Center = new Rect(0.5f, 0.5f, 0, 0);
        public static readonly Rect RightCenter = new Rect(1, 0.5f, 0, 0);
        /// <summary>
        /// Going by these names, y = 1 is the bottom edge and y = 0 the top, so the vertical value
        /// grows downward.
        /// </summary>
        public static readonly Rect BottomLeft = new Rect(0, 1, 0, 0);
        public static readonly Rect BottomCenter = new Rect(0.5f, 1, 0, 0);
        public static readonly Rect BottomRight = new Rect(1, 1, 0, 0);
        /// <summary>
        /// LeftStretch keeps x at 0 and sets the fourth component to 1, covering the full height at
        /// the left edge.
        /// </summary>
        public static readonly Rect LeftStretch = new Rect(0, 0, 0, 1);
        public static readonly Rect RightStretch = new Rect(1, 0, 0, 1);
        /// <summary>
        /// TopStretch sets the third component to 1 instead, covering the full width.
        /// </summary>
        public static readonly Rect TopStretch = new Rect(0, 0, 1, 0);
        public static readonly Rect BottomStretch = new Rect(0, 1, 1, 0);
        /// <summary>
        /// Fill sets both span components to 1 from the origin, covering the whole parent.
        /// </summary>
        public static readonly Rect Fill = new Rect(0, 0, 1, 1);

    }
}
