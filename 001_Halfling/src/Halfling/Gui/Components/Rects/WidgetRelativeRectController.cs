using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// Places its widget next to another widget: the widget's <see cref="TargetCorner"/> goes on the other widget's
	/// <see cref="SourceCorner"/> (a menu box under its category). When the screen has less room than the preferred
	/// space on that side, the widget goes to the opposite side instead; it is kept on the screen.
	/// </summary>
	public class WidgetRelativeRectController : WidgetComponent
	{
		#region Fields

		private readonly Widget _relativeTo;
		private bool _positioning;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a controller that places its widget relative to the given widget.
		/// </summary>
		public WidgetRelativeRectController(Widget relativeTo)
		{
			_relativeTo = relativeTo ?? throw new ArgumentNullException(nameof(relativeTo));
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets the corner of the other widget that the widget is placed at.</summary>
		public Corner SourceCorner { get; set; } = Corner.BottomLeft;

		/// <summary>Gets or sets the corner of the widget that is put on the source corner.</summary>
		public Corner TargetCorner { get; set; } = Corner.TopLeft;

		/// <summary>Gets or sets the room wanted to the side the widget opens to, across.</summary>
		public float PreferredHorizontalSpace { get; set; }

		/// <summary>Gets or sets the room wanted to the side the widget opens to, down or up.</summary>
		public float PreferredVerticalSpace { get; set; }

		/// <summary>Gets or sets whether the widget takes the width of the other widget.</summary>
		public bool MatchWidth { get; set; }

		/// <summary>Gets or sets whether the widget takes the height of the other widget.</summary>
		public bool MatchHeight { get; set; }

		/// <summary>Gets or sets whether the widget's size is limited to the screen.</summary>
		public bool RestrictAutoSizeBounds { get; set; }

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetRelativeRectController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			SourceCorner = other.SourceCorner;
			TargetCorner = other.TargetCorner;
			PreferredHorizontalSpace = other.PreferredHorizontalSpace;
			PreferredVerticalSpace = other.PreferredVerticalSpace;
			MatchWidth = other.MatchWidth;
			MatchHeight = other.MatchHeight;
			RestrictAutoSizeBounds = other.RestrictAutoSizeBounds;
		}

		protected override void OnComponentActivated()
		{
			_relativeTo.ScreenRectChanged += OnRectChanged;
			Widget.ScreenRectSizeChanged += OnRectChanged;
			Position();
		}

		protected override void OnComponentDeactivated()
		{
			_relativeTo.ScreenRectChanged -= OnRectChanged;
			Widget.ScreenRectSizeChanged -= OnRectChanged;
		}

		private void OnRectChanged(object sender, RectEventArgs e)
		{
			Position();
		}

		/// <summary>
		/// Puts the widget's target corner on the other widget's source corner, flipping to the other side where the
		/// screen has less room than preferred.
		/// </summary>
		private void Position()
		{
			if (_positioning || Widget == null)
				return;

			_positioning = true;
			try
			{
				Rect sourceRect = _relativeTo.ScreenRect;
				Vector2D size = Widget.ScreenRect.Size;
				var rootWidget = Widget.Root?.RootWidget as Widget;
				Rect screen = rootWidget != null ? rootWidget.ScreenRect : sourceRect;

				if (MatchWidth)
					size.X = sourceRect.Width;
				if (MatchHeight)
					size.Y = sourceRect.Height;
				if (RestrictAutoSizeBounds && rootWidget != null)
				{
					size.X = Math.Min(size.X, screen.Width);
					size.Y = Math.Min(size.Y, screen.Height);
				}

				bool right = IsRight(SourceCorner), bottom = IsBottom(SourceCorner);
				bool targetRight = IsRight(TargetCorner), targetBottom = IsBottom(TargetCorner);

				float sourceX = right ? sourceRect.X + sourceRect.Width : sourceRect.X;
				float roomRight = screen.X + screen.Width - sourceX;
				float roomLeft = sourceX - screen.X;
				if (!targetRight && roomRight < Math.Min(PreferredHorizontalSpace, size.X) && roomLeft > roomRight)
				{
					right = !right;
					targetRight = true;
				}
				else if (targetRight && roomLeft < Math.Min(PreferredHorizontalSpace, size.X) && roomRight > roomLeft)
				{
					right = !right;
					targetRight = false;
				}

				float sourceY = bottom ? sourceRect.Y + sourceRect.Height : sourceRect.Y;
				float roomBelow = screen.Y + screen.Height - sourceY;
				float roomAbove = sourceY - screen.Y;
				if (!targetBottom && roomBelow < Math.Min(PreferredVerticalSpace, size.Y) && roomAbove > roomBelow)
				{
					bottom = !bottom;
					targetBottom = true;
				}
				else if (targetBottom && roomAbove < Math.Min(PreferredVerticalSpace, size.Y) && roomBelow > roomAbove)
				{
					bottom = !bottom;
					targetBottom = false;
				}

				var anchor = new Vector2D(right ? sourceRect.X + sourceRect.Width : sourceRect.X, bottom ? sourceRect.Y + sourceRect.Height : sourceRect.Y);
				var loc = anchor - new Vector2D(targetRight ? size.X : 0, targetBottom ? size.Y : 0);
				if (rootWidget != null)
				{
					loc.X = Math.Max(screen.X, Math.Min(loc.X, screen.X + screen.Width - size.X));
					loc.Y = Math.Max(screen.Y, Math.Min(loc.Y, screen.Y + screen.Height - size.Y));
				}
				Widget.ScreenRect = new Rect(loc, size);
			}
			finally
			{
				_positioning = false;
			}
		}

		private static bool IsRight(Corner c) => c == Corner.TopRight || c == Corner.BottomRight;

		private static bool IsBottom(Corner c) => c == Corner.BottomLeft || c == Corner.BottomRight;

		#endregion
	}
}
