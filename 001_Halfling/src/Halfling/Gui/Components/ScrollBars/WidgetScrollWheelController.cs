using System;
using System.Diagnostics;

namespace Halfling.Gui.Components.ScrollBars
{
	/// <summary>
	/// Scrolls a scroll bar with the mouse wheel while the mouse is over the widget, either in steps or smoothly
	/// (moving towards the target value at a speed proportional to the distance left).
	/// </summary>
	public class WidgetScrollWheelController : WidgetComponent
	{
		#region Fields

		private static readonly Stopwatch s_clock = Stopwatch.StartNew();

		private readonly ScrollBar _scrollBar;
		private float _targetValue;
		private bool _smoothing;
		private double _lastTime;

		#endregion

		#region Properties

		/// <summary>Value added per wheel notch (negative: wheel up scrolls towards the minimum).</summary>
		public float IncrementAmount { get; set; } = -48f;
		public bool EnableSmoothScrolling { get; set; }
		/// <summary>Fraction of the remaining distance covered per second while smooth scrolling.</summary>
		public float SmoothVelocityFraction { get; set; } = 20f;
		/// <summary>Smallest smooth scrolling speed, in value units per second.</summary>
		public float MinSmoothVelocity { get; set; } = 400f;

		#endregion

		#region Ctors

		public WidgetScrollWheelController(ScrollBar scrollBar)
		{
			_scrollBar = scrollBar ?? throw new ArgumentNullException(nameof(scrollBar));
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetScrollWheelController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			IncrementAmount = other.IncrementAmount;
			EnableSmoothScrolling = other.EnableSmoothScrolling;
			SmoothVelocityFraction = other.SmoothVelocityFraction;
			MinSmoothVelocity = other.MinSmoothVelocity;
		}

		protected override void OnComponentActivated()
		{
			Widget.BeforeFrameInput += OnBeforeFrameInput;
		}

		protected override void OnComponentDeactivated()
		{
			Widget.BeforeFrameInput -= OnBeforeFrameInput;
			_smoothing = false;
		}

		private void OnBeforeFrameInput(object sender, EventArgs e)
		{
			float notches = App.Mouse.WheelVelocity.Value;
			if (notches != 0 && Widget.IsMouseOver && Widget.IsInputActive && _scrollBar.IsActive)
				Scroll(notches * IncrementAmount);

			if (_smoothing)
				StepSmooth();
		}

		/// <summary>
		/// Scrolls by the given amount (smoothly when enabled).
		/// </summary>
		public void Scroll(float amount)
		{
			if (!EnableSmoothScrolling)
			{
				_scrollBar.Value = Clamp(_scrollBar.Value + amount);
				return;
			}

			_targetValue = Clamp((_smoothing ? _targetValue : _scrollBar.Value) + amount);
			if (!_smoothing)
			{
				_smoothing = true;
				_lastTime = s_clock.Elapsed.TotalSeconds;
			}
		}

		private void StepSmooth()
		{
			double now = s_clock.Elapsed.TotalSeconds;
			float dt = (float)(now - _lastTime);
			_lastTime = now;

			float remaining = _targetValue - _scrollBar.Value;
			float speed = Math.Max(Math.Abs(remaining) * SmoothVelocityFraction, MinSmoothVelocity);
			float step = speed * dt;
			if (step >= Math.Abs(remaining))
			{
				_scrollBar.Value = _targetValue;
				_smoothing = false;
			}
			else
			{
				_scrollBar.Value += Math.Sign(remaining) * step;
			}
		}

		private float Clamp(float value)
		{
			return Math.Max(_scrollBar.MinValue, Math.Min(value, _scrollBar.MaxValue));
		}

		#endregion
	}
}
