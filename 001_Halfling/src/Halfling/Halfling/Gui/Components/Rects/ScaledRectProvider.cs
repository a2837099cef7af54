/*
 * Produces a copy of another provider's rectangle with its position and size multiplied by a
 * per-axis scale. It refreshes when the source changes or when the scale is set to a different
 * value. The scaled rectangle lives in an owned SimpleRectProvider whose events are forwarded as
 * this class's own.
 */
namespace Halfling.Gui.Components.Rects
{
	using Halfling.Events;
	using Halfling.Geometry;
	using System;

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
				// Same null and identity rules as OffsetRectProvider.RelativeTo. The old source is
				// unsubscribed before the new one is watched.
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (value != p_rectProvider)
				{
					if (p_rectProvider != null) WeakEventHandler.Unsubscribe(p_rectProvider, nameof(p_rectProvider.ScreenRectChanged), this.OnProvidedRectChanged);
					p_rectProvider = value;
					WeakEventHandler.Subscribe(p_rectProvider, nameof(p_rectProvider.ScreenRectChanged), this.OnProvidedRectChanged);
					this.RefreshScreenRect();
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
					this.RefreshScreenRect();
				}
			}
		}

		public ScaledRectProvider(IRectProvider rectProvider, Vector2D scale)
		{
			if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));

			_srp = new SimpleRectProvider(Rect.Zero, this);

			// The source is set first because RefreshScreenRect reads it. That first refresh uses
			// whatever scale the field holds before the next line assigns it.
			this.RectProvider = rectProvider;
			this.Scale = scale;
		}

		private void OnProvidedRectChanged(object sender, RectEventArgs e)
		{
			this.RefreshScreenRect();
		}

		private void RefreshScreenRect()
		{
			var providedRect = this.RectProvider.ScreenRect;
			// Position is scaled too, so the rectangle scales about the origin: (10,20,100,50)
			// with scale (2,0.5) becomes (20,10,200,25).
			_srp.ScreenRect = new Rect(providedRect.X * this.Scale.X, providedRect.Y * this.Scale.Y, providedRect.Width * this.Scale.X, providedRect.Height * this.Scale.Y);
		}
	}
}
