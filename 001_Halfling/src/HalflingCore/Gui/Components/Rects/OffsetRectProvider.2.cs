/*
 * Keeps a rectangle that follows another provider's screen rect, with each edge shifted by its own
 * offset. A new source, a new offset value or a change event from the source all lead to
 * RefreshProvidedRect. That method writes the result into an inner SimpleRectProvider, and this
 * object's events and ScreenRect pass through to it. The constructor must create the inner
 * provider before it assigns RelativeTo, because that setter refreshes at once.
 */
using Halfling.Events;
using Halfling.Geometry;
using System;

namespace Halfling.Gui.Components.Rects {
    public partial class OffsetRectProvider {
        /// <summary>
        /// Handlers are stored on the inner provider, not on this object, so they follow its
        /// notifications.
        /// </summary>
        public event EventHandler<RectEventArgs> ScreenRectChanged { add { _outputRectProvider.ScreenRectChanged += value; } remove { _outputRectProvider.ScreenRectChanged -= value; } }
        public event EventHandler<RectEventArgs> ScreenRectLocationChanged { add { _outputRectProvider.ScreenRectLocationChanged += value; } remove { _outputRectProvider.ScreenRectLocationChanged -= value; } }
        public event EventHandler<RectEventArgs> ScreenRectSizeChanged { add { _outputRectProvider.ScreenRectSizeChanged += value; } remove { _outputRectProvider.ScreenRectSizeChanged -= value; } }
        public IRectProvider RelativeTo {
            get { return _relativeTo; }
            set {
                if(value == null) {
                    throw new ArgumentNullException(nameof(value));
                }
                // Assigning the same provider again does nothing, so the handler is never
                // subscribed twice.
                if(!object.ReferenceEquals(value, _relativeTo)) {
                    if(_relativeTo != null) {
                        // The old source is unhooked first so it no longer drives this rect.
                        _relativeTo.ScreenRectChanged -= _onRelativeRectChanged;
                        _onRelativeRectChanged = null;
                    }
                    _relativeTo = value;
                    // The removal callback reads _relativeTo when it runs, so it detaches from
                    // whichever source is current at that moment.
                    _onRelativeRectChanged = WeakEventHandler<RectEventArgs>.Create(OnRelativeRectChanged, e => _relativeTo.ScreenRectChanged -= e);
                    _relativeTo.ScreenRectChanged += _onRelativeRectChanged;
                    // The output is recomputed at once so it matches the new source without
                    // waiting for an event.
                    RefreshProvidedRect();
                }
            }
        }
        public float LeftOffset {
            get {
                return _leftOffset;
            }
            set {
                // float.Equals treats NaN as equal to NaN, so setting NaN twice refreshes only
                // once.
                if(!value.Equals(_leftOffset)) {
                    _leftOffset = value;
                    RefreshProvidedRect();
                }
            }
        }
        public float TopOffset {
            get {
                return _topOffset;
            }
            set {
                if(!value.Equals(_topOffset)) {
                    _topOffset = value;
                    RefreshProvidedRect();
                }
            }
        }
        public float RightOffset {
            get {
                return _rightOffset;
            }
            set {
                if(!value.Equals(_rightOffset)) {
                    _rightOffset = value;
                    RefreshProvidedRect();
                }
            }
        }
        public float BottomOffset {
            get {
                return _bottomOffset;
            }
            set {
                if(!value.Equals(_bottomOffset)) {
                    _bottomOffset = value;
                    RefreshProvidedRect();
                }
            }
        }
        public Rect ScreenRect { get { return _outputRectProvider.ScreenRect; } }

        public OffsetRectProvider(IRectProvider relativeTo, float leftOffset = 0, float topOffset = 0, float rightOffset = 0, float bottomOffset = 0) {
            if(relativeTo == null) {
                throw new ArgumentNullException(nameof(relativeTo));
            }
            // Rect.Zero is overwritten by the refresh that the RelativeTo assignment below
            // triggers.
            _outputRectProvider = new SimpleRectProvider(Rect.Zero, this);
            _leftOffset = leftOffset;
            _topOffset = topOffset;
            _rightOffset = rightOffset;
            _bottomOffset = bottomOffset;
            RelativeTo = relativeTo;
        }
        private void RefreshProvidedRect() {
            var precursor = _relativeTo.ScreenRect;
            // Edges are shifted independently, so a source of (10,20,110,70) with offsets
            // (5,5,-5,-5) becomes (15,25,105,65), an inset.
            _outputRectProvider.ScreenRect = Rect.FromEdges(precursor.Left + _leftOffset, precursor.Top + _topOffset, precursor.Right + RightOffset, precursor.Bottom + _bottomOffset);
        }
        /// <summary>
        /// The event arguments are ignored, and the rect is rebuilt from the source's current
        /// ScreenRect.
        /// </summary>
        private void OnRelativeRectChanged(object sender, RectEventArgs e) {
            RefreshProvidedRect();
        }
    }
}
