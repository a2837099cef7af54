using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
    /// <summary>
    /// A class that allows a screen rectangle to be set manually by the user.
    /// </summary>
    public partial class SimpleRectProvider
    {
        /// <summary>
        /// This event is raised whenever the <see cref="ScreenRect"/> changes.
        /// </summary>
        public event EventHandler<RectEventArgs> ScreenRectChanged;

        /// <summary>
        /// This event is raised whenever the <see cref="ScreenRect"/>'s location changes.
        /// </summary>
        public event EventHandler<RectEventArgs> ScreenRectLocationChanged;

        /// <summary>
        /// This event is raised whenever the <see cref="ScreenRect"/>'s size changes.
        /// </summary>
        public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

        /// <summary>
        /// The screen rectangle.
        /// </summary>
        public Rect ScreenRect
        {
            get => _screenRect;
            set
            {
                if (value.Equals(_screenRect)) return;
                Rect oldScreenRect = _screenRect;
                _screenRect = value;
                ScreenRectChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldScreenRect));

                if (!oldScreenRect.Location.Equals(_screenRect.Location))
                    ScreenRectLocationChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldScreenRect));
                if (!oldScreenRect.Size.Equals(_screenRect.Size))
                    ScreenRectSizeChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldScreenRect));
            }
        }

        /// <summary>
        /// Constructs this SimpleRectProvider.
        /// </summary>
        /// <param name="screenRect">The rectangle that this provider stores.</param>
        /// <param name="sender">The initial sender of the rectangle changed events. Set this to null if you want
        /// the rect provider to be the sender.</param>
        public SimpleRectProvider(Rect screenRect, object sender)
        {
            _sender = sender ?? this;
            _screenRect = screenRect;
        }
    }
}
