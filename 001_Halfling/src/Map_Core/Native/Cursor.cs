/*
 * Cursor is the abstract base for cursors, holding the pixel size and the CreationParameters that
 * record how each one was made. Dispose(true) runs through a virtual Dispose(bool) that does
 * nothing here, so derived cursors override it to free their resources.
 */
using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Path = Halfling.IO.Path;

namespace Halfling.Windows
{
    [TrackMultipleReferences]
    public abstract partial class Cursor : IDisposable
    {
        #region Constructors

        protected Cursor(IntVector2D size, CreationParameters createParams)
        {
            Size = size;
            CreateParams = createParams;
        }

        #endregion
        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
        #region Nested Types

        public partial class CreationParameters
        {
            /// <summary>
            /// CursorManager reads these fields to decide how to serialize a cursor: a file path
            /// with hot spot and scale, or an OS cursor.
            /// </summary>
            public CreationParameters(Halfling.IO.AbsolutePath filePath, OSCursor? osCursor, IntVector2D hotSpot, float scale)
            {
                FilePath = filePath;
                OSCursor = osCursor;
                HotSpot = hotSpot;
                Scale = scale;
            }
        }

        #endregion
    }
}
