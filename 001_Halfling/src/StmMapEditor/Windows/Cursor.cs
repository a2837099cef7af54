using System;
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Windows {
    [DeserializeOnceAndSave]
    public abstract class Cursor : IDisposable {

        #region Public Properties

        /// <summary>
        /// Get the size of the cursor (in pixels).
        /// </summary>
        public IntVector2D Size { get; private set; }

        /// <summary>
        /// Get the hotspot of the cursor.
        /// </summary>    
        public IntVector2D HotSpot { get; private set; }

        /// <summary>
        /// Get the filepath to the file containing the cursor.
        /// This will be null if the cursor is an OS cursor.
        /// </summary>
        public AbsolutePath FilePath { get; private set; }

        /// <summary>
        /// Get the OS cursor of the cursor.       
        /// This will be null if the cursor is a file cursor.
        /// </summary>
        public OSCursor? OSCursor { get; private set; }

        #endregion

        #region Constructors

        protected Cursor(IntVector2D size, IntVector2D hotspot, AbsolutePath filepath, OSCursor? osCursor) {
            Size = size;
            HotSpot = hotspot;
            FilePath = filepath;
            OSCursor = osCursor;
        }

        #endregion

        #region Public Methods

        public void Dispose() {
            Dispose(true);
        }

        #endregion

        #region Protected Methods

        protected virtual void Dispose(bool disposing) {

        }

        #endregion
    }
}
