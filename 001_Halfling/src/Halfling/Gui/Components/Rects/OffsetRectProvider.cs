/*
 * Builds a screen rectangle by adding four edge offsets to another provider's rectangle. The
 * result is stored in an internal SimpleRectProvider, whose change events are exposed directly as
 * this class's events. It is recalculated when the source provider reports a change, when the
 * source is replaced, or when an offset is set to a different value.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	public class OffsetRectProvider : IRectProvider
	{
		private readonly SimpleRectProvider _outputRectProvider;
		private IRectProvider _relativeTo;
		private float _leftOffset, _topOffset, _rightOffset, _bottomOffset;

		public OffsetRectProvider(IRectProvider relativeTo, float leftOffset = 0, float topOffset = 0, float rightOffset = 0, float bottomOffset = 0)
		{
			if(relativeTo == null)
				throw new ArgumentNullException(nameof(relativeTo));

			// The output provider must exist before RelativeTo is assigned below, because that
			// assignment writes the refreshed rectangle into it. The offsets are stored first so
			// the initial refresh already uses them.
			_outputRectProvider = new SimpleRectProvider(Rect.Zero, this);
			_leftOffset = leftOffset;
			_topOffset = topOffset;
			_rightOffset = rightOffset;
			_bottomOffset = bottomOffset;
			RelativeTo = relativeTo;
		}

		public event EventHandler<RectEventArgs> ScreenRectChanged
		{
			add { _outputRectProvider.ScreenRectChanged += value; }
			remove { _outputRectProvider.ScreenRectChanged -= value; }
		}

		public event EventHandler<RectEventArgs> ScreenRectLocationChanged
		{
			add { _outputRectProvider.ScreenRectLocationChanged += value; }
			remove { _outputRectProvider.ScreenRectLocationChanged -= value; }
		}

		public event EventHandler<RectEventArgs> ScreenRectSizeChanged
		{
			add { _outputRectProvider.ScreenRectSizeChanged += value; }
			remove { _outputRectProvider.ScreenRectSizeChanged -= value; }
		}

		public IRectProvider RelativeTo
		{
			get { return _relativeTo; }
			set
			{
				if(value == null)
					throw new ArgumentNullException(nameof(value));

				// Assigning the same provider again does nothing, so no duplicate handler is
				// subscribed. Switching detaches the handler from the old provider before
				// attaching it to the new one.
				if(value != _relativeTo)
				{
					if (_relativeTo != null)
						_relativeTo.ScreenRectChanged -= OnRelativeRectChanged;

					_relativeTo = value;
					_relativeTo.ScreenRectChanged += OnRelativeRectChanged;

					RefreshProvidedRect();
				}
			}
		}

		public float LeftOffset
		{
			get { return _leftOffset; }
			set
			{
				if(value != _leftOffset)
				{
					_leftOffset = value;
					RefreshProvidedRect();
				}
			}
		}

		public float TopOffset
		{
			get { return _topOffset; }
			set
			{
				if(value != _topOffset)
				{
					_topOffset = value;
					RefreshProvidedRect();
				}
			}
		}

		public float RightOffset
		{
			get { return _rightOffset; }
			set
			{
				if(value != _rightOffset)
				{
					_rightOffset = value;
					RefreshProvidedRect();
				}
			}
		}

		public float BottomOffset
		{
			get { return _bottomOffset; }
			set
			{
				if(value != _bottomOffset)
				{
					_bottomOffset = value;
					RefreshProvidedRect();
				}
			}
		}

		public Rect ScreenRect => _outputRectProvider.ScreenRect;

		/// <summary>
		/// Each offset is added to its edge, so positive right or bottom offsets grow the
		/// rectangle. For example, source edges left 10, top 20, right 110 and bottom 70 with
		/// offsets 5, 5, -5, -5 give 15, 25, 105, 65, an inset of 5 on every side.
		/// </summary>
		private void RefreshProvidedRect()
		{
			var rect = _relativeTo.ScreenRect;
			_outputRectProvider.ScreenRect = Rect.FromEdges(rect.Left + _leftOffset, rect.Top + _topOffset, rect.Right + RightOffset, rect.Bottom + _bottomOffset);
		}

		private void OnRelativeRectChanged(object sender, RectEventArgs e)
		{
			RefreshProvidedRect();
		}
	}
}
