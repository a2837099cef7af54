using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.ScrollBars
{
	/// <summary>
	/// Keeps a horizontal and a vertical scroll bar in step with contents shown through a view rect: the bars' ranges
	/// cover the part of the contents outside the view, and each bar is shown never, always or only when needed.
	/// </summary>
	public class WidgetScrollBarController : WidgetComponent
	{
		#region Fields

		private readonly ScrollBar _horizontal;
		private readonly ScrollBar _vertical;
		private readonly IRectProvider _viewRectProvider;
		private IContentsBoundsProvider p_contentsBoundsProvider;
		private ScrollBarShowMode p_showHorizontal = ScrollBarShowMode.WhenNeeded;
		private ScrollBarShowMode p_showVertical = ScrollBarShowMode.WhenNeeded;
		private bool _refreshing;

		#endregion

		#region Events

		/// <summary>Raised after the scroll bars' ranges and visibility were brought up to date.</summary>
		public event EventHandler<EventArgs> ScrollBarsRefreshed;

		#endregion

		#region Properties

		public ScrollBarShowMode ShowHorizontal
		{
			get => p_showHorizontal;
			set { p_showHorizontal = value; Refresh(); }
		}

		public ScrollBarShowMode ShowVertical
		{
			get => p_showVertical;
			set { p_showVertical = value; Refresh(); }
		}

		/// <summary>
		/// What the view scrolls over (by default the children of the scroll box).
		/// </summary>
		public IContentsBoundsProvider ContentsBoundsProvider
		{
			get => p_contentsBoundsProvider;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (value == p_contentsBoundsProvider)
					return;
				if (p_contentsBoundsProvider != null)
					p_contentsBoundsProvider.ContentsBoundsPotentiallyChanged -= OnSomethingChanged;
				p_contentsBoundsProvider = value;
				p_contentsBoundsProvider.ContentsBoundsPotentiallyChanged += OnSomethingChanged;
				Refresh();
			}
		}

		#endregion

		#region Ctors

		public WidgetScrollBarController(ScrollBar horizontal, ScrollBar vertical, IContentsBoundsProvider contentsBoundsProvider, IRectProvider viewRectProvider)
		{
			_horizontal = horizontal ?? throw new ArgumentNullException(nameof(horizontal));
			_vertical = vertical ?? throw new ArgumentNullException(nameof(vertical));
			_viewRectProvider = viewRectProvider ?? throw new ArgumentNullException(nameof(viewRectProvider));
			ContentsBoundsProvider = contentsBoundsProvider;
			_viewRectProvider.ScreenRectSizeChanged += OnSomethingChanged;
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetScrollBarController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			p_showHorizontal = other.ShowHorizontal;
			p_showVertical = other.ShowVertical;
			Refresh();
		}

		/// <summary>
		/// Scrolls the least needed so that the given rect (in contents coordinates) is in view, with up to the given
		/// margins around it.
		/// </summary>
		public void ScrollTo(Rect rect, float horizontalMargin, float verticalMargin)
		{
			var view = _viewRectProvider.ScreenRect;
			float hMargin = Math.Min(horizontalMargin, Math.Max(0, (view.Width - rect.Width) / 2));
			float vMargin = Math.Min(verticalMargin, Math.Max(0, (view.Height - rect.Height) / 2));

			_horizontal.Value = ScrollAxis(_horizontal.Value, view.Width, rect.X - hMargin, rect.X + rect.Width + hMargin, _horizontal);
			_vertical.Value = ScrollAxis(_vertical.Value, view.Height, rect.Y - vMargin, rect.Y + rect.Height + vMargin, _vertical);
		}

		private static float ScrollAxis(float value, float viewSize, float start, float end, ScrollBar bar)
		{
			if (start < value)
				value = start;
			else if (end > value + viewSize)
				value = end - viewSize;
			return Math.Max(bar.MinValue, Math.Min(value, bar.MaxValue));
		}

		protected override void OnComponentActivated()
		{
			Refresh();
		}

		private void OnSomethingChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// Sets each bar's range to the contents outside the view and shows or hides the bars by their show modes.
		/// </summary>
		public void Refresh()
		{
			if (_refreshing || p_contentsBoundsProvider == null)
				return;
			_refreshing = true;
			try
			{
				var contents = p_contentsBoundsProvider.ContentsBounds;
				var view = _viewRectProvider.ScreenRect;

				float minX = Math.Min(0, contents.X);
				float maxX = Math.Max(minX, contents.X + contents.Width - view.Width);
				float minY = Math.Min(0, contents.Y);
				float maxY = Math.Max(minY, contents.Y + contents.Height - view.Height);

				_horizontal.MinValue = minX;
				_horizontal.MaxValue = maxX;
				_horizontal.ClampValue();
				_vertical.MinValue = minY;
				_vertical.MaxValue = maxY;
				_vertical.ClampValue();

				_horizontal.SelfActive = IsShown(p_showHorizontal, maxX > minX);
				_vertical.SelfActive = IsShown(p_showVertical, maxY > minY);
			}
			finally
			{
				_refreshing = false;
			}
			ScrollBarsRefreshed?.Invoke(this, EventArgs.Empty);
		}

		private static bool IsShown(ScrollBarShowMode mode, bool needed)
		{
			switch (mode)
			{
				case ScrollBarShowMode.Always: return true;
				case ScrollBarShowMode.WhenNeeded: return needed;
				default: return false;
			}
		}

		#endregion
	}
}
