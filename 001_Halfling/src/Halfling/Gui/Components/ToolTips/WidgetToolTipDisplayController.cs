using System;
using System.Diagnostics;
using Halfling.Events;
using Halfling.Geometry;

namespace Halfling.Gui.Components.ToolTips
{
	/// <summary>
	/// Shows the text of a tool tip source on a label: after a delay the label gets the source's text and is placed next to
	/// the source (optionally activated and raised); it is cleared when the source goes away.
	/// </summary>
	public class WidgetToolTipDisplayController : WidgetComponent, IToolTipDisplay
	{
		#region Fields

		private static readonly Stopwatch s_clock = Stopwatch.StartNew();

		private readonly Label _label;
		private IToolTipSource _source;
		private double _displayAt;
		private bool _displayed;
		private bool _waiting;

		#endregion

		#region Events

		public event EventHandler<EventArgs> ToolTipDisplayed;
		public event EventHandler<EventArgs> ToolTipCleared;

		#endregion

		#region Properties

		public bool ClearTextWhenSourceCleared { get; set; } = true;
		public bool ToggleWidgetActive { get; set; }
		public bool AutoPosition { get; set; }
		public bool AutoRaise { get; set; }
		public Corner SourceCorner { get; set; } = Corner.BottomLeft;
		public Corner ToolTipCorner { get; set; } = Corner.TopLeft;
		public float PreferredHorizontalSpace { get; set; }
		public float PreferredVerticalSpace { get; set; }
		public Timing.Time Delay { get; set; }
		public Vector2D PositionOffset { get; set; }

		/// <summary>
		/// The source whose tip is shown or waiting to be shown.
		/// </summary>
		public IToolTipSource Source => _source;

		public bool IsDisplayed => _displayed;

		#endregion

		#region Ctors

		public WidgetToolTipDisplayController(Label label)
		{
			_label = label ?? throw new ArgumentNullException(nameof(label));
		}

		#endregion

		#region Settings

		public void CopySettingsFrom(WidgetToolTipDisplayController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			ClearTextWhenSourceCleared = other.ClearTextWhenSourceCleared;
			ToggleWidgetActive = other.ToggleWidgetActive;
			AutoPosition = other.AutoPosition;
			AutoRaise = other.AutoRaise;
			SourceCorner = other.SourceCorner;
			ToolTipCorner = other.ToolTipCorner;
			PreferredHorizontalSpace = other.PreferredHorizontalSpace;
			PreferredVerticalSpace = other.PreferredVerticalSpace;
			Delay = other.Delay;
			PositionOffset = other.PositionOffset;
		}

		#endregion

		#region IToolTipDisplay

		public void SetToolTipSource(IToolTipSource source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (source == _source)
				return;

			if (_source != null)
				Clear();

			_source = source;
			if (_source.TextProvider != null)
				_source.TextProvider.TextChanged += OnSourceTextChanged;

			if (Delay.Seconds <= 0)
			{
				Display();
			}
			else
			{
				_displayAt = s_clock.Elapsed.TotalSeconds + Delay.Seconds;
				if (!_waiting)
				{
					_waiting = true;
					_label.BeforeFrameInput += OnBeforeFrameInput;
				}
			}
		}

		public void ClearToolTipSource(IToolTipSource currentSource)
		{
			if (currentSource != _source)
				return;
			Clear();
		}

		#endregion

		#region Showing

		private void OnBeforeFrameInput(object sender, EventArgs e)
		{
			if (_source == null || _displayed)
			{
				StopWaiting();
				return;
			}
			if (s_clock.Elapsed.TotalSeconds >= _displayAt)
			{
				StopWaiting();
				Display();
			}
		}

		private void StopWaiting()
		{
			if (_waiting)
			{
				_waiting = false;
				_label.BeforeFrameInput -= OnBeforeFrameInput;
			}
		}

		private void Display()
		{
			_source.OnAboutToBeDisplayed();
			_label.Text = _source.TextProvider?.Text;
			if (ToggleWidgetActive)
				_label.SelfActive = true;
			if (AutoRaise)
				_label.RaiseToFront();
			if (AutoPosition)
				PositionNextToSource();
			_displayed = true;
			ToolTipDisplayed?.Invoke(this, EventArgs.Empty);
		}

		private void Clear()
		{
			StopWaiting();
			if (_source?.TextProvider != null)
				_source.TextProvider.TextChanged -= OnSourceTextChanged;
			_source = null;
			bool wasDisplayed = _displayed;
			_displayed = false;
			if (ClearTextWhenSourceCleared)
				_label.Text = null;
			if (ToggleWidgetActive)
				_label.SelfActive = false;
			if (wasDisplayed)
				ToolTipCleared?.Invoke(this, EventArgs.Empty);
		}

		private void OnSourceTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			if (_displayed)
				_label.Text = e.NewValue;
		}

		/// <summary>
		/// Puts the label's tool tip corner on the source's corner (plus the offset); when there is less room than the
		/// preferred space on that side of the screen, the tip goes to the opposite side of the source instead.
		/// </summary>
		private void PositionNextToSource()
		{
			var sourceRect = _source.RectProvider.ScreenRect;
			var size = _label.ScreenRect.Size;
			var rootWidget = _label.Root?.RootWidget as Widget;
			var screen = rootWidget != null ? rootWidget.ScreenRect : sourceRect;

			bool right = IsRight(SourceCorner), bottom = IsBottom(SourceCorner);
			bool tipRight = IsRight(ToolTipCorner), tipBottom = IsBottom(ToolTipCorner);
			var offset = PositionOffset;

			float roomRight = screen.X + screen.Width - (right ? sourceRect.X + sourceRect.Width : sourceRect.X);
			if (!tipRight && roomRight < Math.Min(PreferredHorizontalSpace, size.X + offset.X))
			{
				right = !right;
				tipRight = true;
				offset.X = -offset.X;
			}
			float roomBelow = screen.Y + screen.Height - (bottom ? sourceRect.Y + sourceRect.Height : sourceRect.Y);
			if (!tipBottom && roomBelow < Math.Min(PreferredVerticalSpace, size.Y + offset.Y))
			{
				bottom = !bottom;
				tipBottom = true;
				offset.Y = -offset.Y;
			}

			var anchor = new Vector2D(right ? sourceRect.X + sourceRect.Width : sourceRect.X, bottom ? sourceRect.Y + sourceRect.Height : sourceRect.Y);
			var loc = anchor + offset - new Vector2D(tipRight ? size.X : 0, tipBottom ? size.Y : 0);
			loc.X = Math.Max(screen.X, Math.Min(loc.X, screen.X + screen.Width - size.X));
			loc.Y = Math.Max(screen.Y, Math.Min(loc.Y, screen.Y + screen.Height - size.Y));
			_label.ScreenRect = new Rect(loc, size);
		}

		private static bool IsRight(Corner c) => c == Corner.TopRight || c == Corner.BottomRight;
		private static bool IsBottom(Corner c) => c == Corner.BottomLeft || c == Corner.BottomRight;

		#endregion
	}
}
