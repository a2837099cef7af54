/*
 * Publishes a copy of another provider's rectangle with a fixed amount added to each of its four
 * edges. A weak subscription to the source's ScreenRectChanged, and any change to the source or to
 * an offset, all lead to RefreshProvidedRect, which recomputes the rectangle. The result is stored
 * in an inner SimpleRectProvider that is given this instance when created. The three events here
 * forward their handlers to that inner provider. The constructor creates the inner provider and
 * stores the offsets before it assigns RelativeTo, because that assignment already computes the
 * first rectangle.
 */
using Halfling.Events;
using Halfling.Geometry;
using System;
namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// This does not create a sub-rectangle within the screen.
	/// The rect provided by this type offsets the rect
	/// provided by another rect provider by the specified amounts.
	/// </summary>
	public partial class OffsetRectProvider
	{
		/// <summary>
		/// Handlers are attached to the inner provider rather than kept here, so these events are
		/// raised by whatever that provider does when RefreshProvidedRect assigns its ScreenRect.
		/// </summary>
		public event EventHandler<RectEventArgs> ScreenRectChanged
		{
			add => _outputRectProvider.ScreenRectChanged += value;
			remove => _outputRectProvider.ScreenRectChanged -= value;
		}

		public event EventHandler<RectEventArgs> ScreenRectLocationChanged
		{
			add => _outputRectProvider.ScreenRectLocationChanged += value;
			remove => _outputRectProvider.ScreenRectLocationChanged -= value;
		}

		public event EventHandler<RectEventArgs> ScreenRectSizeChanged
		{
			add => _outputRectProvider.ScreenRectSizeChanged += value;
			remove => _outputRectProvider.ScreenRectSizeChanged -= value;
		}

		public IRectProvider RelativeTo
		{
			get
			{
				return p_relativeTo;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// Assigning the current source again does nothing. A different source is
				// unsubscribed from the old one, subscribed, and then used at once to recompute
				// the rectangle.
				if (value != p_relativeTo)
				{
					if (p_relativeTo != null)
					{
						WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_relativeTo, nameof(IRectProvider.ScreenRectChanged), OnRelativeRectChanged, false);
					}
					p_relativeTo = value;
					WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_relativeTo, nameof(IRectProvider.ScreenRectChanged), OnRelativeRectChanged, false);
					RefreshProvidedRect();
				}
			}
		}
		public float LeftOffset
		{
			get
			{
				return _leftOffset;
			}
			set
			{
				// float.Equals treats NaN as equal to NaN, so assigning NaN twice in a row
				// triggers only one refresh.
				if (!value.Equals(_leftOffset))
				{
					_leftOffset = value;
					RefreshProvidedRect();
				}
			}
		}
		public float TopOffset
		{
			get
			{
				return _topOffset;
			}
			set
			{
				if (!value.Equals(_topOffset))
				{
					_topOffset = value;
					RefreshProvidedRect();
				}
			}
		}
		public float RightOffset
		{
			get
			{
				return _rightOffset;
			}
			set
			{
				if (!value.Equals(_rightOffset))
				{
					_rightOffset = value;
					RefreshProvidedRect();
				}
			}
		}
		public float BottomOffset
		{
			get
			{
				return _bottomOffset;
			}
			set
			{
				if (!value.Equals(_bottomOffset))
				{
					_bottomOffset = value;
					RefreshProvidedRect();
				}
			}
		}

		public Rect ScreenRect
		{
			get
			{
				return _outputRectProvider.ScreenRect;
			}
		}

		public OffsetRectProvider(IRectProvider relativeTo, float leftOffset = 0f, float topOffset = 0f, float rightOffset = 0f, float bottomOffset = 0f)
		{
			if (relativeTo == null)
				throw new ArgumentNullException(nameof(relativeTo));

			// This must exist before RelativeTo is assigned, because that setter calls
			// RefreshProvidedRect, which writes to it.
			_outputRectProvider = new SimpleRectProvider(Rect.Zero, this);
			_leftOffset = leftOffset;
			_topOffset = topOffset;
			_rightOffset = rightOffset;
			_bottomOffset = bottomOffset;
			RelativeTo = relativeTo;
		}

		private void RefreshProvidedRect()
		{
			// Each offset is added to its edge. Source edges 10, 20, 110, 70 with offsets 5, 5,
			// -5, -5 give 15, 25, 105, 65, so positive left/top and negative right/bottom offsets
			// move the edges inward.
			Rect relativeRect = p_relativeTo.ScreenRect;
			_outputRectProvider.ScreenRect = Rect.FromEdges(
				relativeRect.Left + _leftOffset,
				relativeRect.Top + _topOffset,
				relativeRect.Right + RightOffset,
				relativeRect.Bottom + _bottomOffset
			);
		}

		private void OnRelativeRectChanged(object sender, RectEventArgs e)
		{
			RefreshProvidedRect();
		}
	}
}
