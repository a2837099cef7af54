/*
 * Small data types passed between a window's main loop and its event handlers. One carries a
 * main-loop iteration's sleep hint and present flag, one carries a dirty rectangle, and one
 * carries dragged text plus an Accept flag that handlers can set.
 */
using System;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Windows {
    public struct ApplicationMainIterationResult {

        #region Public Data

        /// <summary>
        /// ApplicationMain sleeps only when this is greater than Time.Zero, so the default means no
        /// sleep.
        /// </summary>
        public Time SuggestedSleepTime;

        /// <summary> True when the frame was not drawn, so the window should not present it. </summary>
        public bool DontPresent;

        #endregion
        #region Constructors

        public ApplicationMainIterationResult(Time suggestedSleepTime = default(Time)) {
            SuggestedSleepTime = suggestedSleepTime;
            DontPresent = false;
        }

        #endregion
    }

    public class DirtyRegionEventArgs : EventArgs {

        #region Public Properties

        public IntRect DirtyRegion { get; private set; }

        #endregion
        #region Constructors

        public DirtyRegionEventArgs(IntRect dirtyRegion) {
            DirtyRegion = dirtyRegion;
        }

        #endregion
    }

    public class DragEventArgs : EventArgs {

        #region Public Properties

        public String Text { get; private set; }
        /// <summary>
        /// InvokeDragEnter reads this back after the handlers run; it stays false unless a handler
        /// sets it.
        /// </summary>
        public bool Accept { get; set; }

        #endregion
        #region Constructors

        public DragEventArgs(String text) {
            Text = text;
        }

        #endregion
    }
}
