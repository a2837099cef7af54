/*
 * Wraps another IRectProvider and exposes only its screen rect and change events, passing each
 * straight through to the wrapped provider so callers can read and watch the rect without reaching
 * the wrapped object.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
    public partial class ReadOnlyRectProvider : IRectProvider
    {
        #region Events

        /// <summary>
        /// Explicit implementation: handlers are attached to the wrapped provider itself, so they
        /// fire whenever that provider raises the event.
        /// </summary>
        event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
        {
            add => _rectProvider.ScreenRectChanged += value;
            remove => _rectProvider.ScreenRectChanged -= value;
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
        {
            add => _rectProvider.ScreenRectLocationChanged += value;
            remove => _rectProvider.ScreenRectLocationChanged -= value;
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
        {
            add => _rectProvider.ScreenRectSizeChanged += value;
            remove => _rectProvider.ScreenRectSizeChanged -= value;
        }

        #endregion

        #region Properties

        public Rect ScreenRect => _rectProvider.ScreenRect;

        #endregion

        public ReadOnlyRectProvider(IRectProvider rectProvider)
        {
            // Rejecting null here lets every forwarding member dereference the wrapped provider
            // without checks.
            if (rectProvider == null)
                throw new ArgumentNullException("rectProvider");

            _rectProvider = rectProvider;
        }
    }
}
