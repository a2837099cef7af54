/*
 * Supplies a screen rectangle that either follows a window's size or keeps a fixed default size,
 * with storage and change events handled by an inner SimpleRectProvider. Subscriptions to
 * FullWindowRectProvider's events are forwarded to that inner provider, which reports the outer
 * object as sender. SimpleRectProvider stores a rect, raises a general change event, then raises
 * location and size events only for the parts that differ.
 */
using System;

using Halfling.Geometry;
using Halfling.Windows;
using Halfling.Events;

namespace Halfling.Gui.Components.Rects
{
	public partial class FullWindowRectProvider
	{
		// ** CONSTRUCTORS **

		public FullWindowRectProvider(Window window)
		{
			// Passing this makes handlers see the full-window provider as sender.
			_srp = new SimpleRectProvider(Rect.Zero, this);
			Window = window;
		}

		public FullWindowRectProvider(Vector2D defaultSize)
		{
			_srp = new SimpleRectProvider(Rect.Zero, this);
			// With no window attached, the rect stays at the origin with this size until Window is
			// set.
			_srp.ScreenRect = new Rect(Vector2D.Zero, defaultSize);
		}

		// ** EVENTS **

		public event EventHandler<RectEventArgs> ScreenRectChanged
		{
			add { _srp.ScreenRectChanged += value; }
			remove { _srp.ScreenRectChanged -= value; }
		}

		public event EventHandler<RectEventArgs> ScreenRectLocationChanged
		{
			add { _srp.ScreenRectLocationChanged += value; }
			remove { _srp.ScreenRectLocationChanged -= value; }
		}

		public event EventHandler<RectEventArgs> ScreenRectSizeChanged
		{
			add { _srp.ScreenRectSizeChanged += value; }
			remove { _srp.ScreenRectSizeChanged -= value; }
		}

		// ** PROPERTIES **

		public Rect ScreenRect => _srp.ScreenRect;

		public Window Window
		{
			get { return p_window; }
			set
			{
				if (value != p_window)
				{
					if (p_window != null)
					{
						// The old window is detached first so its resizes stop updating this rect;
						// setting null keeps the last rect.
						p_window.ResizedOrModeChanged -= _onWindowResized;
						_onWindowResized = null;
					}

					p_window = value;

					if (p_window != null)
					{
						// The wrapper is given a callback that removes it from
						// ResizedOrModeChanged.
						_onWindowResized = WeakEventHandler<EventArgs>.Create(OnWindowResized, (e) => p_window.ResizedOrModeChanged -= e);
						p_window.ResizedOrModeChanged += _onWindowResized;

						// Syncs at once, since attaching raises no resize event.
						_srp.ScreenRect = new Rect(Vector2D.Zero, p_window.Size);
					}
				}
			}
		}

		// ** METHODS **

		private void OnWindowResized(object sender, EventArgs e) => _srp.ScreenRect = new Rect(Vector2D.Zero, Window.Size);
	}

	public partial class SimpleRectProvider
	{
		// ** CONSTRUCTORS **

		public SimpleRectProvider(Rect screenRect, object sender = null)
		{
			// A null sender falls back to this provider.
			_sender = sender ?? this;
			_screenRect = screenRect;
		}

		// ** EVENTS **

		public event EventHandler<RectEventArgs> ScreenRectChanged;
		public event EventHandler<RectEventArgs> ScreenRectLocationChanged;
		public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

		// ** PROPERTIES **

		public Rect ScreenRect
		{
			get { return _screenRect; }
			set
			{
				// Equal values return early, so no event fires.
				if (!value.Equals(_screenRect))
				{
					var old = _screenRect;

					_screenRect = value;

					// Always fires first; moving (0,0,10,10) to (5,0,10,10) then raises only the
					// location event.
					ScreenRectChanged?.Invoke(_sender, new RectEventArgs(_screenRect, old));

					if (!old.Location.Equals(_screenRect.Location))
						ScreenRectLocationChanged?.Invoke(_sender, new RectEventArgs(_screenRect, old));

					if (!old.Size.Equals(_screenRect.Size))
						ScreenRectSizeChanged?.Invoke(_sender, new RectEventArgs(_screenRect, old));
				}
			}
		}
	}
}
