using System;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Serialization;

namespace Halfling.Windows
{
    /// <summary>
    /// Abstract base class for resources that display mouse cursors.
    /// </summary>
    [TrackMultipleReferences]
    public abstract partial class Cursor : IDisposable
    {
        /// <summary>
        /// Encapsulates parameters used to create a cursor.
        /// </summary>
        public partial class CreationParameters
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CreationParameters" /> class.
            /// </summary>
            /// <param name="filePath">The path to the file of the cursor. Set to null for create via OSCursor.</param>
            /// <param name="osCursor">The OS cursor to create. Set to null for create via file.</param>
            /// <param name="hotSpot">The hot spot (center) of the cursor.</param>
            /// <param name="scale">Scale by which to enlarge the cursor. Defaults to 1.0.</param>
            public CreationParameters(AbsolutePath filePath, OSCursor? osCursor, IntVector2D hotSpot, float scale)
            {
                FilePath = filePath;
                OSCursor = osCursor;
                HotSpot = hotSpot;
                Scale = scale;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cursor"/> class.
        /// </summary>
        /// <param name="size">Size of the cursor image.</param>
        /// <param name="createParams">Cursor creation parameters.</param>
        protected Cursor(IntVector2D size, CreationParameters createParams)
        {
            Size = size;
            CreateParams = createParams;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if actively disposing of managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
