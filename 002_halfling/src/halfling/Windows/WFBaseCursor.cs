using Halfling.Geometry;
using Halfling.IO;
using WinFormsCursor = System.Windows.Forms.Cursor;

namespace Halfling.Windows
{
    /// <summary>
    /// Represents a Windows Forms cursor.
    /// </summary>
    public abstract class WFBaseCursor : Cursor
    {
        /// <summary>
        /// Gets a System.Windows.Forms.Cursor, that represents this cursor, at a particular scale.
        /// </summary>
        /// <param name="scale">The scale of the cursor.</param>
        public abstract WinFormsCursor GetSystemCursorForScale(float scale);
        
        /// <summary>
        /// Initializes a new instance of the WFBaseCursor class.
        /// </summary>
        /// <param name="size">The size of the cursor.</param>
        /// <param name="hotspot">The hotspot of the cursor.</param>
        /// <param name="filepath">The path to the cursor file. Null if there is none.</param>
        /// <param name="osCursor">The OSCursor value that represents the system-wide cursor of the same shape. Null if none is available.</param>
        protected WFBaseCursor(IntVector2D size, IntVector2D hotspot, AbsolutePath filepath, OSCursor? osCursor)
            : base(size, hotspot, filepath, osCursor)
        {
        }
    }
}
