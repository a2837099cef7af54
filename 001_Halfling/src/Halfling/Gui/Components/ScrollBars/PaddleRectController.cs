/*
 * Positions a scroll-bar paddle widget along a track rect supplied by an IRectProvider, using the
 * current, min and max values of a ranged float provider. Changes to a setting, to either
 * provider, to the provider's rect size, to the value range or to the widget's own LocalRect all
 * lead to RefreshWidgetLocalRect. That method computes a normalized position t and asks
 * CalculateRectValues and CalculatePaddleSize for the paddle's offset and length along the chosen
 * axis. It then writes the widget's LocalRect and updates the two page rects on either side of the
 * paddle. Refreshes are skipped while the component is inactive and redone on activation, and
 * GetValueFromPaddleLocation runs the mapping in reverse to turn a paddle position back into a
 * value.
 */
using System;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;

namespace Halfling.Gui.Components.ScrollBars
{
	/// <summary>
	/// An <see cref="WidgetComponent"/> that controls a paddle rect. Maintains two <see cref="PageDecreaseRectProvider"/> and <see cref="PageIncreaseRectProvider"/> rects that mark off the area that isn't taken up by the paddle rect.
	/// If the paddle rect takes up the entire widget, both page rects will be empty.
	/// Automatically listenes to the owning <see cref="WidgetComponent.Widget"/>'s <see cref="Widget.LocalRectChanged"/> event, so the component only ever modifies the paddle rect and nothing else.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class PaddleRectController : WidgetComponent
	{
		#region Public - IRectProvider RectProvider

		/// <summary>
		/// Unlike the settings marked with Serialize below, this provider has no serialization
		/// attribute; the constructor requires it and the setter rejects null, so it is never null
		/// after construction.
		/// </summary>
		public IRectProvider RectProvider
		{ get => p_rectProvider; set {
			if(value == null)
				throw new ArgumentNullException(nameof(value));

			if(value != p_rectProvider)
			{
				// The old provider is null only before the first assignment, which the constructor
				// makes.
				if(p_rectProvider != null)
					WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectSizeChanged), OnProvidedScreenRectSizeChanged);

				p_rectProvider = value;
				WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectSizeChanged), OnProvidedScreenRectSizeChanged);

				RefreshWidgetLocalRect();
			}
		} }
		#endregion
		#region Public - IRangedValueProvider<float> ValueProvider

		public IRangedValueProvider<float> ValueProvider
		{ get => p_valueProvider; set {
			if(value == null)
				throw new ArgumentNullException(nameof(value));

			if(value != p_valueProvider)
			{
				// Value, min and max changes all call the same refresh, because each can move the
				// paddle through t and, in DynamicValue mode, also resize it.
				if(p_valueProvider != null)
				{
					WeakEventHandler.Unsubscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, nameof(IValueProvider<float>.ValueChanged), OnValueChanged);
					WeakEventHandler.Unsubscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, nameof(IRangedValueProvider<float>.MinValueChanged), OnValueChanged);
					WeakEventHandler.Unsubscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, nameof(IRangedValueProvider<float>.MaxValueChanged), OnValueChanged);
				}

				p_valueProvider = value;
				WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, nameof(IValueProvider<float>.ValueChanged), OnValueChanged);
				WeakEventHandler.Subscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, nameof(IRangedValueProvider<float>.MinValueChanged), OnValueChanged);
				WeakEventHandler.Subscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, nameof(IRangedValueProvider<float>.MaxValueChanged), OnValueChanged);

				RefreshWidgetLocalRect();
			}
		} }
		#endregion
		#region Public - PaddleDirection PaddleDirection

		[Serialize(Optional = true)]
		public PaddleDirection PaddleDirection
		{ get => p_paddleDirection; set {
			if(value != p_paddleDirection)
			{
				p_paddleDirection = value;
				RefreshWidgetLocalRect();
			}
		} }
		#endregion
		#region Public - PaddleSizeMode PaddleSizeMode

		[Serialize(Optional = true)]
		public PaddleSizeMode PaddleSizeMode
		{ get => p_paddleSizeMode; set {
			if(value != p_paddleSizeMode)
			{
				p_paddleSizeMode = value;
				RefreshWidgetLocalRect();
			}
		} }
		#endregion
		#region Public - float PaddlePixelSize

		[Serialize(Optional = true)]
		public float PaddlePixelSize
		{ get => p_paddlePixelSize;set {
			// float.Equals treats NaN as equal to NaN, unlike ==, so assigning NaN a second time
			// does not trigger another refresh.
			if(value.Equals(p_paddlePixelSize) == false)
			{
				p_paddlePixelSize = value;
				RefreshWidgetLocalRect();
			}
		} }
		#endregion
		#region Public - float PaddleValueSize

		[Serialize(Optional = true)]
		public float PaddleValueSize
		{ get => p_paddleValueSize;set {
			if(value.Equals(p_paddleValueSize) == false)
			{
				p_paddleValueSize = value;
				RefreshWidgetLocalRect();
			}
		} }
		#endregion
		#region Public - float MinPaddlePixelSize

		[Serialize(Optional = true)]
		public float MinPaddlePixelSize
		{ get => p_minPaddlePixelSize; set {
			if(value.Equals(p_minPaddlePixelSize) == false)
			{
				p_minPaddlePixelSize = value;
				RefreshWidgetLocalRect();
			}
		} }
		#endregion

		#region Constructor

		public PaddleRectController(IRectProvider rectProvider, IRangedValueProvider<float> valueProvider)
		{
			// Defaults are set before the providers are assigned because each provider setter
			// calls RefreshWidgetLocalRect, which reads these settings.
			this.p_paddleDirection = PaddleDirection.LeftToRight;
			this.p_paddleSizeMode = PaddleSizeMode.FixedPixel;
			this.p_paddlePixelSize = 24;
			this.p_paddleValueSize = 1;
			this.p_minPaddlePixelSize = 24;

			if(rectProvider == null)
				throw new ArgumentNullException(nameof(rectProvider));
			if(valueProvider == null)
				throw new ArgumentNullException(nameof(valueProvider));

			this.RectProvider = rectProvider;
			this.ValueProvider = valueProvider;

			this._pageDecreaseRect = new SimpleRectProvider(Rect.Zero, this);
			this._pageIncreaseRect = new SimpleRectProvider(Rect.Zero, this);

			this.PageDecreaseRectProvider = new ReadOnlyRectProvider(this._pageDecreaseRect);
			this.PageIncreaseRectProvider = new ReadOnlyRectProvider(this._pageIncreaseRect);
		}
		#endregion

		#region Public - void CopySettingsFrom(PaddleRectController other)

		public void CopySettingsFrom(PaddleRectController other)
		{
			if(other == null)
				throw new ArgumentNullException(nameof(other));

			// Only layout settings are copied, not the providers. Each setter refreshes
			// separately, so this can refresh up to five times.
			this.PaddleDirection = other.PaddleDirection;
			this.PaddleSizeMode = other.PaddleSizeMode;
			this.PaddlePixelSize = other.PaddlePixelSize;
			this.PaddleValueSize = other.PaddleValueSize;
			this.MinPaddlePixelSize = other.MinPaddlePixelSize;
		}
		#endregion
		#region Public - float GetValueFromPaddleLocation(Vector2D paddleTopLeft)

		public float GetValueFromPaddleLocation(Vector2D paddleTopLeft)
		{
			if(this.Widget == null)
				throw new InvalidOperationException("Cannot get the value given a paddle location when no Widget is attached.");

			// Easiest way: calculate where the paddle should be in a [0, 1] lerp then just lerp value provider by that much
			float fullParentWidth;
			float parentWidth;

			// If min and max are same then we always return min
			if(ValueProvider.MinValue.Equals(ValueProvider.MaxValue))
				return ValueProvider.MinValue;

			// fullParentWidth is the distance the paddle can travel (track length minus paddle
			// length), and parentWidth is how far the paddle has moved from the start edge. For
			// the reversed directions that distance is measured from the far edge. Example: track
			// X=100, width 200, paddle width 40, paddle X=180 gives 160 and 80, so t=0.5, and with
			// min 0 and max 10 the result is 5.
			switch(this.PaddleDirection)
			{
				case PaddleDirection.LeftToRight:
					fullParentWidth = RectProvider.ScreenRect.Width - this.Widget.ScreenRect.Width;
					parentWidth = paddleTopLeft.X - RectProvider.ScreenRect.X;
					break;
				case PaddleDirection.RightToLeft:
					fullParentWidth = RectProvider.ScreenRect.Width - this.Widget.ScreenRect.Width;
					parentWidth = RectProvider.ScreenRect.Right - paddleTopLeft.X - this.Widget.ScreenRect.Width;
					break;
				case PaddleDirection.TopToBottom:
					fullParentWidth = RectProvider.ScreenRect.Height - this.Widget.ScreenRect.Height;
					parentWidth = paddleTopLeft.Y - RectProvider.ScreenRect.Y;
					break;
				case PaddleDirection.BottomToTop:
					fullParentWidth = RectProvider.ScreenRect.Height - this.Widget.ScreenRect.Height;
					parentWidth = RectProvider.ScreenRect.Bottom - paddleTopLeft.Y - this.Widget.ScreenRect.Height;
					break;
				default:
					throw new InvalidOperationException($"Unknown {nameof(PaddleDirection)} '{this.PaddleDirection}'.");
			}

			// When the paddle fills the track, both values are 0 and 0/0 yields NaN, which is
			// handled next.
			var t = parentWidth / fullParentWidth;
			// In the case where the scroll bar is max size, just always set to min
			if(float.IsNaN(t))
				return ValueProvider.MinValue;

			var value = Mathx.Lerp(ValueProvider.MinValue, ValueProvider.MaxValue, t);
			return Mathx.Clamp(value, ValueProvider.MinValue, ValueProvider.MaxValue);
		}
		#endregion

		#region Protected - override void OnComponentActivated()

		/// <summary>
		/// Hook up some events, refresh the local rect
		/// </summary>
		protected override void OnComponentActivated()
		{
			// Listening here means any outside change to the widget's LocalRect is immediately
			// overwritten by a recomputed one.
			this.Widget.LocalRectChanged += this.OnWidgetLocalRectChanged;

			// Refresh on activation because RefreshWidgetLocalRect does nothing while inactive, so
			// changes made earlier have not been applied yet.
			RefreshWidgetLocalRect();
		}
		#endregion
		#region Protected - override void OnComponentDeactivated()

		/// <summary>
		/// Unsubscribe from events
		/// </summary>
		protected override void OnComponentDeactivated()
		{ this.Widget.LocalRectChanged -= this.OnWidgetLocalRectChanged; }
		#endregion

		#region Private - void OnWidgetLocalRectChanged(object sender, RectEventArgs e)

		/// <summary>
		/// React to when this.Widget's LocalRect changes
		/// </summary>
		private void OnWidgetLocalRectChanged(object sender, RectEventArgs e)
		{ this.RefreshWidgetLocalRect(); }
		#endregion
		#region Private - void OnProvidedScreenRectSizeChanged(object sender, RectEventArgs e)

		/// <summary>
		/// A resized track changes the travel distance and, in DynamicValue mode, the paddle
		/// length.
		/// </summary>
		private void OnProvidedScreenRectSizeChanged(object sender, RectEventArgs e)
		{ this.RefreshWidgetLocalRect(); }
		#endregion
		#region Private - void OnValueChanged(object sender, ValueChangedEventArgs<float> e)

		private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
		{ this.RefreshWidgetLocalRect(); }
		#endregion
		#region Private - void RefreshWidgetLocalRect()

		private void RefreshWidgetLocalRect()
		{
			if(this.IsActive == false)
				return;

			// Local Management
			var localRect = new Rect(Vector2D.Zero, RectProvider.ScreenRect.Size);
			var min = ValueProvider.MinValue;
			var max = ValueProvider.MaxValue;
			// Example: min 0, max 10 and value 5 give t=0.5. When min equals max the range is
			// zero, so the paddle is centered instead of dividing by zero.
			var t = min.Equals(max) ? 0.5f : Mathx.InverseLerp(ValueProvider.MinValue, ValueProvider.MaxValue, ValueProvider.Value);

			// Initialize local space rects, trying to fill the parent completely is the "default" case
			var localDecrease = localRect;
			// Both page rects start as the whole track. Each direction below then trims them so
			// that they cover only the space before and after the paddle.
			var localIncrease = localRect;

			switch(this.PaddleDirection)
			{
			case Halfling.Gui.PaddleDirection.LeftToRight:
				this.CalculateRectValues(t,
					localRect.X, localRect.Width,
					out localRect.X, out localRect.Width);
				localDecrease.Right = localRect.Left;
				localIncrease.Left = localRect.Right;
				break;
			case Halfling.Gui.PaddleDirection.RightToLeft:
				// The reversed directions use 1 - t, so the minimum value puts the paddle at the
				// right end.
				this.CalculateRectValues(1 - t,
					localRect.X, localRect.Width,
					out localRect.X, out localRect.Width);
				// For RightToLeft the decrease region lies to the paddle's right and the increase
				// region to its left.
				localDecrease.Left = localRect.Right;
				localIncrease.Right = localRect.Left;
				break;
			case Halfling.Gui.PaddleDirection.TopToBottom:
				this.CalculateRectValues(t,
					localRect.Y, localRect.Height,
					out localRect.Y, out localRect.Height);
				localDecrease.Bottom = localRect.Top;
				localIncrease.Top = localRect.Bottom;
				break;
			case Halfling.Gui.PaddleDirection.BottomToTop:
				this.CalculateRectValues(1 - t,
					localRect.Y, localRect.Height,
					out localRect.Y, out localRect.Height);
				localDecrease.Top = localRect.Bottom;
				localIncrease.Bottom = localRect.Top;
				break;
			default:
				throw new NotSupportedException($"Unknown {nameof(PaddleDirection)} '{this.PaddleDirection}'.");
			}

			// The paddle rect is written first; the page rects are then converted to screen space
			// through the same widget.
			this.Widget.LocalRect = localRect;

			// Screen Management
			this._pageDecreaseRect.ScreenRect = this.Widget.LocalToScreenRect(localDecrease);
			this._pageIncreaseRect.ScreenRect = this.Widget.LocalToScreenRect(localIncrease);
		}
		#endregion
		#region Private - void CalculateRectValues(float t, float parentX, float parentWidth, out float outX, out float outWidth)

		private void CalculateRectValues(float t,
			float parentX, float parentWidth,
			out float outX, out float outWidth)
		{
			// Works on one axis only. The callers pass X/Width or Y/Height depending on the paddle
			// direction.
			var paddleSize = this.CalculatePaddleSize(parentWidth);

			// If we should be taking up the entire parent, just set to parent values
			if(paddleSize >= parentWidth)
			{
				outX = parentX;
				outWidth = parentWidth;
			}
			// Otherwise
			else
			{
				// Reduce parent width by the paddle width so that the remaning space we need to divide up is accurate
				parentWidth -= paddleSize;

				// Example: parentX 0, track 200, paddle 40 and t 0.25 give travel 160, so outX is
				// 40 and outWidth is 40.
				outX = parentX + (parentWidth * t);
				outWidth = paddleSize;
			}
		}
		#endregion
		#region Private - float CalculatePaddleSize(float parentWidth)

		private float CalculatePaddleSize(float parentWidth)
		{
			switch(this.PaddleSizeMode)
			{
			case Halfling.Gui.PaddleSizeMode.FixedPixel:
				// In FixedPixel mode MinPaddlePixelSize is not applied, and the size is clamped
				// only later by CalculateRectValues when it exceeds the track.
				return this.PaddlePixelSize;
			case Halfling.Gui.PaddleSizeMode.DynamicValue:
				// The paddle covers PaddleValueSize out of a range widened by that same amount.
				// Example: track 200, min 0, max 3 and PaddleValueSize 1 give range 4, so the
				// paddle length is 50. With max 9 the formula gives 20, which is raised to the
				// default minimum of 24.
				var valueRange = ValueProvider.MaxValue - ValueProvider.MinValue + PaddleValueSize;
				return Mathx.Max(parentWidth * PaddleValueSize / valueRange, MinPaddlePixelSize);
			default:
				throw new InvalidOperationException($"Unknown {nameof(PaddleSizeMode)} '{this.PaddleSizeMode}'.");
			}
		}
		#endregion
	}
}
