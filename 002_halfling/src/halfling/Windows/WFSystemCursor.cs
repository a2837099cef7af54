using System;
using Halfling.Geometry;

namespace Halfling.Windows
{
    /// <summary>
    /// Represents a Win32-managed cursor.
    /// </summary>
    public class WFSystemCursor : WFBaseCursor
    {
        private readonly System.Windows.Forms.Cursor _sysCursor;
        
        /// <summary>
        /// Initializes a new instance of the WFSystemCursor class.
        /// </summary>
        /// <param name="sysCursor">The System.Windows.Forms.Cursor on which to base this cursor.</param>
        /// <param name="osCursor">The OSCursor value that represents the system-wide cursor of the same shape. Null if there is no equivalent.</param>
        public WFSystemCursor(System.Windows.Forms.Cursor sysCursor, OSCursor? osCursor)
            : base((IntVector2D)sysCursor.Size, (IntVector2D)sysCursor.HotSpot, null, osCursor)
        {
            if (sysCursor == null)
            {
                throw new ArgumentNullException("sysCursor");
            }

            _sysCursor = sysCursor;
        }

        /// <summary>
        /// Disposes of the resources used by the cursor.
        /// </summary>
        /// <param name="disposing">Indicates whether unmanaged resources which are part of this class instance should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sysCursor.Dispose();
            }
        }
        
        /// <summary>
        /// Gets a System.Windows.Forms.Cursor, that represents this cursor, at a particular scale.
        /// </summary>
        /// <param name="scale">The scale of the cursor.</param>
        public override System.Windows.Forms.Cursor GetSystemCursorForScale(float scale)
        {
            return _sysCursor;
        }
    }
}
