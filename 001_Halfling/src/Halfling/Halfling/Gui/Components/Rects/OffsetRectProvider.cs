/*
 * Produces a rectangle whose edges are another provider's edges, each shifted by its own offset,
 * and recomputes it when the source rectangle or any offset changes. The result is written into an
 * owned SimpleRectProvider, and that provider's change events are exposed as this class's events,
 * so the inner provider raises the notifications.
 */
namespace Halfling.Gui.Components.Rects
{
	using System;
	using Halfling.Events;
	using Halfling.Geometry;

	public partial class OffsetRectProvider
	{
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
			get => p_relativeTo;
			set
			{
				// Null is rejected because RefreshProvidedRect reads the source's rectangle.
				// Assigning the current source again does nothing.
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (value != p_relativeTo)
				{
					// The old source is unsubscribed first, so its later changes stop refreshing
					// this rectangle.
					if (p_relativeTo != null) WeakEventHandler.Unsubscribe(p_relativeTo, nameof(p_relativeTo.ScreenRectChanged), this.OnRelativeRectChanged);
					p_relativeTo = value;
					WeakEventHandler.Subscribe(p_relativeTo, nameof(p_relativeTo.ScreenRectChanged), this.OnRelativeRectChanged);
					this.RefreshProvidedRect();
				}
			}
		}

		public float LeftOffset
		{
			get => _leftOffset;
			set
			{
				if (!value.Equals(_leftOffset))
				{
					_leftOffset = value;
					this.RefreshProvidedRect();
				}
			}
		}

		public float TopOffset
		{
			get => _topOffset;
			set
			{
				if (!value.Equals(_topOffset))
				{
					_topOffset = value;
					this.RefreshProvidedRect();
				}
			}
		}

		public float RightOffset
		{
			get => _rightOffset;
			set
			{
				if (!value.Equals(_rightOffset))
				{
					_rightOffset = value;
					this.RefreshProvidedRect();
				}
			}
		}

		public float BottomOffset
		{
			get => _bottomOffset;
			set
			{
				if (!value.Equals(_bottomOffset))
				{
					_bottomOffset = value;
					this.RefreshProvidedRect();
				}
			}
		}

		public Rect ScreenRect => _outputRectProvider.ScreenRect;

		public OffsetRectProvider(IRectProvider relativeTo, float leftOffset = 0, float topOffset = 0, float rightOffset = 0, float bottomOffset = 0)
		{
			if (relativeTo == null) throw new ArgumentNullException(nameof(relativeTo));

			// Created before any offset or source is set, because the RelativeTo setter calls
			// RefreshProvidedRect, which writes to it.
			_outputRectProvider = new SimpleRectProvider(Rect.Zero, this);

			_leftOffset = leftOffset;
			_topOffset = topOffset;
			_rightOffset = rightOffset;
			_bottomOffset = bottomOffset;

			// Assigned last, through the property, so the subscription is made and the first
			// refresh sees the offsets already stored.
			this.RelativeTo = relativeTo;
		}

		private void RefreshProvidedRect()
		{
			var rel = p_relativeTo.ScreenRect;
			// Each offset is added to its own edge, so a positive right or bottom offset grows the
			// rectangle. Source edges 10,20,110,70 with offsets 5,5,-5,-5 give 15,25,105,65.
			_outputRectProvider.ScreenRect = Rect.FromEdges(rel.Left + _leftOffset, rel.Top + _topOffset, rel.Right + _rightOffset, rel.Bottom + _bottomOffset);
		}

		private void OnRelativeRectChanged(object sender, RectEventArgs e)
		{
			this.RefreshProvidedRect();
		}
	}
}
