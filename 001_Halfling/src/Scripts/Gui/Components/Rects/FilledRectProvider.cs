/*
 * Derives a screen rectangle that covers part of another provider's rectangle, sized by where a
 * ranged float value sits between its minimum and maximum. It subscribes to the source rectangle's
 * change event and to the value provider's value, min and max events, and each of these routes
 * into RefreshScreenRect. That method recomputes both axes from the current fill modes and stores
 * the result through the ScreenRect setter, which raises events only for real changes.
 */
using System;

namespace Halfling.Gui.Components.Rects
{
	public class FilledRectProvider : IRectProvider
	{
		public event EventHandler<RectEventArgs> ScreenRectChanged;
		public event EventHandler<RectEventArgs> ScreenRectLocationChanged;
		public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

		public Geometry.Rect ScreenRect
		{
			get => p_screenRect;
			private set
			{
				if (value != p_screenRect)
				{
					var oldRect = p_screenRect;
					p_screenRect = value;
					// The general change event fires first, then the location and size events for
					// whichever parts differ; each receives the new and the old rectangle.
					ScreenRectChanged?.Invoke(this, new RectEventArgs(ScreenRect, oldRect));
					if (oldRect.Location != value.Location)
						ScreenRectLocationChanged?.Invoke(this, new RectEventArgs(ScreenRect, oldRect));
					if (oldRect.Size != value.Size)
						ScreenRectSizeChanged?.Invoke(this, new RectEventArgs(ScreenRect, oldRect));
				}
			}
		}

		public IRectProvider RectProvider
		{
			get => p_rectProvider;
			set
			{
				// Null is rejected here, so RefreshScreenRect's null check matters only inside the
				// constructor, where RectProvider is assigned before ValueProvider and the first
				// refresh returns early.
				if (value == null) throw new ArgumentNullException("value");
				if (ReferenceEquals(value, p_rectProvider))
					return;

				// Unsubscribing keeps the previous provider from triggering refreshes after it is
				// replaced.
				if (p_rectProvider != null)
					p_rectProvider.ScreenRectChanged -= OnProvidedScreenRectChanged;
				p_rectProvider = value;
				p_rectProvider.ScreenRectChanged += OnProvidedScreenRectChanged;
				RefreshScreenRect();
			}
		}
		public Values.IRangedValueProvider<float> ValueProvider
		{
			get => p_valueProvider;
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (ReferenceEquals(value, p_valueProvider))
					return;

				if (p_valueProvider != null)
				{
					p_valueProvider.ValueChanged -= OnValueChanged;
					// Min and max changes use the same handler because they change the normalized
					// fill fraction just as a value change does.
					p_valueProvider.MinValueChanged -= OnValueChanged;
					p_valueProvider.MaxValueChanged -= OnValueChanged;
				}
				p_valueProvider = value;
				p_valueProvider.ValueChanged += OnValueChanged;
				p_valueProvider.MinValueChanged += OnValueChanged;
				p_valueProvider.MaxValueChanged += OnValueChanged;
				RefreshScreenRect();
			}
		}
		public HorizontalFillMode HorizontalFillMode
		{
			get => p_hFillMode;
			set
			{
				if (value != p_hFillMode)
				{
					p_hFillMode = value;
					RefreshScreenRect();
				}
			}
		}
		public VerticalFillMode VerticalFillMode
		{
			get => p_vFillMode;
			set
			{
				if (value != p_vFillMode)
				{
					p_vFillMode = value;
					RefreshScreenRect();
				}
			}
		}

		private Geometry.Rect p_screenRect;
		private IRectProvider p_rectProvider;
		private Values.IRangedValueProvider<float> p_valueProvider;
		/// <summary>
		/// Horizontal filling defaults to LeftToRight, while the vertical mode takes the enum's
		/// default value.
		/// </summary>
		private HorizontalFillMode p_hFillMode = HorizontalFillMode.LeftToRight;
		private VerticalFillMode p_vFillMode;

		public FilledRectProvider(IRectProvider rectProvider, Values.IRangedValueProvider<float> valueProvider)
		{
			if (rectProvider == null) throw new ArgumentNullException("rectProvider");
			if (valueProvider == null) throw new ArgumentNullException("valueProvider");

			RectProvider = rectProvider;
			ValueProvider = valueProvider;
			RefreshScreenRect();
		}

		/// <summary>
		/// Only the fill modes are copied, and the providers are left as they are; each assignment
		/// refreshes only if the mode actually differs.
		/// </summary>
		public void CopySettingsFrom(FilledRectProvider other)
		{
			if (other == null) throw new ArgumentNullException("other");
			HorizontalFillMode = other.HorizontalFillMode;
			VerticalFillMode = other.VerticalFillMode;
		}

		private void OnProvidedScreenRectChanged(object sender, RectEventArgs e)
		{
			RefreshScreenRect();
		}
		private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
		{
			RefreshScreenRect();
		}
		private void RefreshScreenRect()
		{
			if (RectProvider == null || ValueProvider == null) return;

			var providedRect = RectProvider.ScreenRect;
			// This is the fraction of the way Value lies from MinValue to MaxValue; for example,
			// 50 in a range of 0 to 200 gives 0.25.
			var value = Mathx.InverseLerp(ValueProvider.MinValue, ValueProvider.MaxValue, ValueProvider.Value);
			float left, right, top, bottom;
			GetLeftAndRight(out left, out right, providedRect.Left, providedRect.Right, value, HorizontalFillMode);
			GetTopAndBottom(out top, out bottom, providedRect.Top, providedRect.Bottom, value, VerticalFillMode);
			// The setter compares against the stored rectangle, so an unchanged result raises no
			// events.
			ScreenRect = Geometry.Rect.FromEdges(left, top, right, bottom);
		}
		private static void GetLeftAndRight(out float left, out float right, float providedLeft, float providedRight, float value, HorizontalFillMode fillMode)
		{
			switch (fillMode)
			{
				case HorizontalFillMode.AlwaysFull:
					left = providedLeft;
					right = providedRight;
					break;
				case HorizontalFillMode.LeftToRight:
					left = providedLeft;
					// The fill is anchored at the left edge. For example, a left of 100, a right
					// of 300 and a value of 0.25 give a right edge of 150.
					right = providedLeft + (providedRight - providedLeft) * value;
					break;
				case HorizontalFillMode.RightToLeft:
					right = providedRight;
					// The fill is anchored at the right edge instead. With the same numbers, the
					// left edge is 300 - 50 = 250.
					left = providedRight - (providedRight - providedLeft) * value;
					break;
				case HorizontalFillMode.CenterOut:
					// The fill is centered on the midpoint. With the same numbers, the width is 50
					// around the center at 200, giving edges at 175 and 225.
					var fillWidth = (providedRight - providedLeft) * value;
					left = (providedLeft + providedRight) / 2 - fillWidth / 2;
					right = left + fillWidth;
					break;
				default:
					// Enum values outside the handled members, such as cast integers, throw
					// instead of producing a rectangle.
					throw new NotSupportedException(string.Format("Unknown HorizontalFillMode '{0}'.", fillMode));
			}
		}
		private static void GetTopAndBottom(out float top, out float bottom, float providedTop, float providedBottom, float value, VerticalFillMode fillMode)
		{
			switch (fillMode)
			{
				case VerticalFillMode.AlwaysFull:
					top = providedTop;
					bottom = providedBottom;
					break;
				case VerticalFillMode.TopToBottom:
					top = providedTop;
					bottom = providedTop + (providedBottom - providedTop) * value;
					break;
				case VerticalFillMode.BottomToTop:
					bottom = providedBottom;
					// For example, a top of 10, a bottom of 50 and a value of 0.5 keep the bottom
					// at 50 and move the top to 30.
					top = providedBottom - (providedBottom - providedTop) * value;
					break;
				case VerticalFillMode.CenterOut:
					var fillHeight = (providedBottom - providedTop) * value;
					// This centers the fill vertically, in the same way as the horizontal
					// CenterOut case.
					top = (providedTop + providedBottom) / 2 - fillHeight / 2;
					bottom = top + fillHeight;
					break;
				default:
					throw new NotSupportedException(string.Format("Unknown VerticalFillMode '{0}'.", fillMode));
			}
		}
	}
}
