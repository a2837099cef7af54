/*
 * Produces a copy of a source rectangle whose position and size are multiplied per axis by a scale
 * vector. It is recomputed whenever the source rectangle or the scale changes. The result is
 * stored in an inner SimpleRectProvider. The three public events pass subscriptions straight
 * through to that inner object, so change notifications come from it.
 */
using System;
using Halfling.Events;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
    public partial class ScaledRectProvider
    {
        public event EventHandler<RectEventArgs> ScreenRectChanged
        {
            add => _srp.ScreenRectChanged += value;
            remove => _srp.ScreenRectChanged -= value;
        }

        public event EventHandler<RectEventArgs> ScreenRectLocationChanged
        {
            add => _srp.ScreenRectLocationChanged += value;
            remove => _srp.ScreenRectLocationChanged -= value;
        }

        public event EventHandler<RectEventArgs> ScreenRectSizeChanged
        {
            add => _srp.ScreenRectSizeChanged += value;
            remove => _srp.ScreenRectSizeChanged -= value;
        }

        public Rect ScreenRect => _srp.ScreenRect;

        public IRectProvider RectProvider
        {
            get => p_rectProvider;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                else if (!ReferenceEquals(value, p_rectProvider))
                {
                    if (p_rectProvider != null)
                    {
                        p_rectProvider.ScreenRectChanged -= _onProvidedRectChanged;
                        _onProvidedRectChanged = null;
                    }
                    p_rectProvider = value;
                    _onProvidedRectChanged = WeakEventHandler<RectEventArgs>.Create(
                        OnProvidedRectChanged,
                        e => p_rectProvider.ScreenRectChanged -= e
                    );
                    p_rectProvider.ScreenRectChanged += _onProvidedRectChanged;
                    RefreshScreenRect();
                }
            }
        }

        public Vector2D Scale
        {
            get => p_scale;
            set
            {
                if (!value.Equals(p_scale))
                {
                    p_scale = value;
                    RefreshScreenRect();
                }
            }
        }

        public ScaledRectProvider(IRectProvider rectProvider, Vector2D scale)
        {
            if (rectProvider == null)
            {
                throw new ArgumentNullException(nameof(rectProvider));
            }

            // The inner provider must exist before RectProvider is assigned, because that setter
            // calls RefreshScreenRect, which writes into it.
            _srp = new SimpleRectProvider(Rect.Zero, this);

            RectProvider = rectProvider;
            Scale = scale;
        }

        private void OnProvidedRectChanged(object sender, RectEventArgs e)
        {
            RefreshScreenRect();
        }

        private void RefreshScreenRect()
        {
            Rect orig = RectProvider.ScreenRect;
            // Position is scaled as well as size, so the scaling is about the origin rather than
            // about the rectangle's own corner. A rectangle at (10, 20) sized 100 by 50 with scale
            // (2, 0.5) becomes one at (20, 10) sized 200 by 25.
            _srp.ScreenRect = new Rect(orig.X * Scale.X, orig.Y * Scale.Y, orig.Width * Scale.X, orig.Height * Scale.Y);
        }
    }
}
