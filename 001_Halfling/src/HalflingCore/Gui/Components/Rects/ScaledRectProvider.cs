/*
 * Publishes another provider's rectangle with its position and size multiplied per axis by Scale.
 * It recomputes on the source's ScreenRectChanged (weak subscription), when the source is
 * replaced, and when Scale changes. The result lives in the inner SimpleRectProvider _srp, and the
 * three events forward their handlers to it.
 */
using Halfling.Events;
using Halfling.Geometry;
using System;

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

		public Rect ScreenRect
		{
			get
			{
				return _srp.ScreenRect;
			}
		}

		public IRectProvider RectProvider
		{
			get
			{
				return p_rectProvider;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				if (value != p_rectProvider)
				{
					if (p_rectProvider != null)
					{
						WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnProvidedRectChanged, false);
					}
					p_rectProvider = value;
					WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnProvidedRectChanged, false);
					RefreshScreenRect();
				}
			}
		}

		public Vector2D Scale
		{
			get
			{
				return p_scale;
			}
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
				throw new ArgumentNullException(nameof(rectProvider));

			// _srp must exist before RectProvider is assigned, because that setter already calls
			// RefreshScreenRect. That first refresh uses the default p_scale, and assigning Scale
			// afterwards refreshes again only if the given scale differs from it.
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
			var currentScreenRect = RectProvider.ScreenRect;
			// The scaling is about the origin, so the position moves as well as the size. Source
			// (10, 20, 100, 50) with scale (2, 0.5) becomes (20, 10, 200, 25).
			_srp.ScreenRect = new Rect(
				currentScreenRect.X * Scale.X,
				currentScreenRect.Y * Scale.Y,
				currentScreenRect.Width * Scale.X,
				currentScreenRect.Height * Scale.Y
			);
		}
	}
}
