/*
 * Keeps a rectangle equal to another provider's screen rectangle shrunk by a padding, recomputing
 * it through Refresh whenever the source provider, the padding or the source rectangle changes;
 * the ScreenRect setter raises events only when the result differs.
 */
namespace Halfling.Gui.Components.Rects
{
	using Halfling.Events;
	using Halfling.Geometry;
	using System;

	public partial class PaddedRectProvider
	{
		public event EventHandler<RectEventArgs> ScreenRectChanged;
		public event EventHandler<RectEventArgs> ScreenRectLocationChanged;
		public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

		public IRectProvider RectProvider
		{
			get => p_rectProvider;
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (p_rectProvider != value)
				{
					// Detaching from the previous provider first stops its later changes from
					// refreshing this rectangle.
					if (p_rectProvider != null) WeakEventHandler.Unsubscribe(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), this.OnProvidedRectChanged);
					p_rectProvider = value;
					WeakEventHandler.Subscribe(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), this.OnProvidedRectChanged);
					this.Refresh();
				}
			}
		}

		public Borders Padding
		{
			get => p_padding;
			set
			{
				if (!value.Equals(p_padding))
				{
					p_padding = value;
					this.Refresh();
				}
			}
		}

		public Rect ScreenRect
		{
			get => _screenRect;
			private set
			{
				if (!value.Equals(_screenRect))
				{
					var oldRect = _screenRect;
					_screenRect = value;

					this.ScreenRectChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldRect));

					// Location and size events fire separately, so moving (0,0,10,10) to
					// (5,0,10,10) raises ScreenRectChanged and ScreenRectLocationChanged but not
					// ScreenRectSizeChanged.
					if (!oldRect.Location.Equals(_screenRect.Location)) this.ScreenRectLocationChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldRect));
					if (!oldRect.Size.Equals(_screenRect.Size)) this.ScreenRectSizeChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldRect));
				}
			}
		}

		public PaddedRectProvider(IRectProvider rectProvider, Borders padding)
		{
			if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));

			// The provider is set before the padding, so its refresh uses the padding held then;
			// setting the padding refreshes again only if the value differs.
			this.RectProvider = rectProvider;
			this.Padding = padding;
		}

		private void Refresh()
		{
			this.ScreenRect = this.Padding.ShrinkRect(this.RectProvider.ScreenRect);
		}

		private void OnProvidedRectChanged(object sender, RectEventArgs e)
		{
			this.Refresh();
		}
	}
}
