/*
 * Exposes another provider's rectangle shrunk by a Borders padding, and raises its own change
 * events. A weak subscription to the source's ScreenRectChanged, and any change to the source or
 * the padding, call Refresh. Refresh stores the result through the private ScreenRect setter,
 * which decides which events to raise.
 */
using Halfling.Events;
using System;

namespace Halfling.Gui.Components.Rects
{
	public partial class PaddedRectProvider
	{
		public event EventHandler<RectEventArgs> ScreenRectChanged;

		public event EventHandler<RectEventArgs> ScreenRectLocationChanged;

		public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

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

				if (p_rectProvider != value)
				{
					if (p_rectProvider != null)
					{
						WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnProvidedRectChanged, false);
					}
					p_rectProvider = value;
					WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnProvidedRectChanged, false);
					Refresh();
				}
			}
		}
		public Borders Padding
		{
			get
			{
				return p_padding;
			}
			set
			{
				if (!value.Equals(p_padding))
				{
					p_padding = value;
					Refresh();
				}
			}
		}
		public Geometry.Rect ScreenRect
		{
			get
			{
				return _screenRect;
			}
			private set
			{
				// Nothing is raised when the rectangle is unchanged. Otherwise ScreenRectChanged
				// fires first, followed by the location and size events only if that part differs.
				// Each event carries the new rectangle and the old one, with _sender as the
				// sender.
				if (!value.Equals(_screenRect))
				{
					var old = _screenRect;
					_screenRect = value;
					ScreenRectChanged?.Invoke(_sender, new RectEventArgs(_screenRect, old));
					if (!old.Location.Equals(_screenRect.Location))
						ScreenRectLocationChanged?.Invoke(_sender, new RectEventArgs(_screenRect, old));
					if (!old.Size.Equals(_screenRect.Size))
						ScreenRectSizeChanged?.Invoke(_sender, new RectEventArgs(_screenRect, old));
				}
			}
		}

		public PaddedRectProvider(IRectProvider rectProvider, Borders padding)
		{
			if (rectProvider == null)
				throw new ArgumentNullException(nameof(rectProvider));

			// Assigning RectProvider already runs Refresh, which uses whatever p_padding holds
			// before the next line. Padding then refreshes again only if the given padding is
			// unequal to that value.
			RectProvider = rectProvider;
			Padding = padding;
		}

		private void Refresh()
		{
			ScreenRect = Padding.ShrinkRect(RectProvider.ScreenRect);
		}

		private void OnProvidedRectChanged(object sender, RectEventArgs e)
		{
			Refresh();
		}
	}
}
