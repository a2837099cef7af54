/*
 * Places a scrollbar paddle widget inside a bounding rect according to a ranged float value, and
 * fills two rects for the regions before and after the paddle. Changes to the bounding rect, to
 * the value or its min or max, to the widget's own rect, or to any setting all lead to
 * RefreshWidgetScreenRect, which places the widget and the two page rects along one axis. Nothing
 * is placed while the component is inactive, and activation forces a refresh to catch up.
 * GetValueFromPaddleLocation does the inverse mapping, turning a paddle top-left position back
 * into a clamped value.
 */
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;
using System;

namespace Halfling.Gui.Components.ScrollBars
{
    /// <summary>
    /// A component for controlling a scrollbar's Widget rect.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial class PaddleRectController : WidgetComponent
    {
        /// <summary>
        /// A provider for the rect the scrollbar's position is bounded to.
        /// </summary>
        public IRectProvider RectProvider
        {
            get
            {
                return p_rectProvider;
            }
            set
            {
                // Null is rejected so every later refresh can read ScreenRect from the provider
                // without checking.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (value != p_rectProvider)
                {
                    if (p_rectProvider != null)
                    {
                        // The handler is detached from the old provider before the swap, so its
                        // rect changes stop moving this paddle.
                        p_rectProvider.ScreenRectChanged -= _onProvidedScreenRectChanged;
                        _onProvidedScreenRectChanged = null;
                    }

                    p_rectProvider = value;
                    // The removal callback reads the p_rectProvider field when it runs rather than
                    // capturing the provider, so it detaches from whichever provider is current at
                    // that moment.
                    _onProvidedScreenRectChanged = WeakEventHandler<RectEventArgs>.Create(OnProvidedScreenRectChanged, (e) => p_rectProvider.ScreenRectChanged -= e);
                    p_rectProvider.ScreenRectChanged += _onProvidedScreenRectChanged;

                    // Refreshing right away snaps the paddle to the new bounds instead of waiting
                    // for the next change event.
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// A provider for the value the scrollbar's position represents.
        /// </summary>
        public IRangedValueProvider<float> ValueProvider
        {
            get
            {
                return p_valueProvider;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (value != p_valueProvider)
                {
                    if (p_valueProvider != null)
                    {
                        p_valueProvider.ValueChanged -= _onValueChanged;
                        p_valueProvider.MinValueChanged -= _onValueChanged;
                        p_valueProvider.MaxValueChanged -= _onValueChanged;
                        _onValueChanged = null;
                    }

                    p_valueProvider = value;
                    // One handler serves all three events, because a new value, min or max each
                    // changes the paddle position t, and min or max also change the size in
                    // DynamicValue mode.
                    _onValueChanged = WeakEventHandler<ValueChangedEventArgs<float>>.Create(OnValueChanged, (e) =>
                    {
                        p_valueProvider.ValueChanged -= e;
                        p_valueProvider.MinValueChanged -= e;
                        p_valueProvider.MaxValueChanged -= e;
                    });
                    p_valueProvider.ValueChanged += _onValueChanged;
                    p_valueProvider.MinValueChanged += _onValueChanged;
                    p_valueProvider.MaxValueChanged += _onValueChanged;

                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// The direction the paddle goes from its 0-position to its 1-position.
        /// </summary>
        [Serialize(Optional = true)]
        public PaddleDirection PaddleDirection
        {
            get
            {
                return p_paddleDirection;
            }
            set
            {
                if (value != p_paddleDirection)
                {
                    p_paddleDirection = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// How the paddle's size is determined.
        /// </summary>
        [Serialize(Optional = true)]
        public PaddleSizeMode PaddleSizeMode
        {
            get
            {
                return p_paddleSizeMode;
            }
            set
            {
                if (value != p_paddleSizeMode)
                {
                    p_paddleSizeMode = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// The length of the paddle (in pixels) when calculating its size based on PaddleSizeMode.FixedPixel.
        /// </summary>
        [Serialize(Optional = true)]
        public float PaddlePixelSize
        {
            get
            {
                return p_paddlePixelSize;
            }
            set
            {
                // float.Equals treats NaN as equal to NaN, so assigning NaN again does not trigger
                // another refresh.
                if (!value.Equals(p_paddlePixelSize))
                {
                    p_paddlePixelSize = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// The length of the paddle (in value units) when calculation its size based on PaddleSizeMode.DynamicValue.
        /// </summary>
        [Serialize(Optional = true)]
        public float PaddleValueSize
        {
            get
            {
                return p_paddleValueSize;
            }
            set
            {
                if (!value.Equals(p_paddleValueSize))
                {
                    p_paddleValueSize = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// The minimum length (in pixels) of the paddle when calculating its size based on PaddleSizeMode.DynamicValue.
        /// </summary>
        [Serialize(Optional = true)]
        public float MinPaddlePixelSize
        {
            get
            {
                return p_minPaddlePixelSize;
            }
            set
            {
                if (!value.Equals(p_minPaddlePixelSize))
                {
                    p_minPaddlePixelSize = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// Constructs a new PaddleRectController object.
        /// </summary>
        /// <param name="rectProvider">A provider for the rect the scrollbar's position is bounded to.</param>
        /// <param name="valueProvider">A provider for the value the scrollbar's position represents.</param>
        public PaddleRectController(IRectProvider rectProvider, IRangedValueProvider<float> valueProvider) :
            base()
        {
            // The defaults are set before the providers are assigned, so any refresh started by
            // those setters already sees these sizes.
            p_paddlePixelSize = 24;
            p_paddleValueSize = 1;
            p_minPaddlePixelSize = 24;

            if (rectProvider == null)
            {
                throw new ArgumentNullException(nameof(rectProvider));
            }
            if (valueProvider == null)
            {
                throw new ArgumentNullException(nameof(valueProvider));
            }

            // Assigning through the properties, not the fields, subscribes to the providers'
            // events.
            RectProvider = rectProvider;
            ValueProvider = valueProvider;

            // Both page rects start at Rect.Zero and get real values only from the first refresh
            // while active. Callers receive read-only wrappers, so only this class moves them.
            _pageDecreaseRect = new SimpleRectProvider(Rect.Zero, this);
            _pageIncreaseRect = new SimpleRectProvider(Rect.Zero, this);
            PageDecreaseRectProvider = new ReadOnlyRectProvider(_pageDecreaseRect);
            PageIncreaseRectProvider = new ReadOnlyRectProvider(_pageIncreaseRect);
        }

        /// <summary>
        /// Copies the settings from another PaddleRectController.
        /// </summary>
        /// <param name="other">The PaddleRectController whose settings will be copied.</param>
        public void CopySettingsFrom(PaddleRectController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            PaddleDirection = other.PaddleDirection;
            PaddleSizeMode = other.PaddleSizeMode;
            PaddlePixelSize = other.PaddlePixelSize;
            PaddleValueSize = other.PaddleValueSize;
            MinPaddlePixelSize = other.MinPaddlePixelSize;
        }

        /// <summary>
        /// Gets the value given the paddle's location.
        /// </summary>
        /// <param name="paddleTopLeft">The top-left of the paddle.</param>
        /// <returns>The value the given paddle top-left position relates to.</returns>
        public float GetValueFromPaddleLocation(Vector2D paddleTopLeft)
        {
            // The widget's current size is needed to find how far the paddle can travel.
            if (Widget == null)
            {
                throw new InvalidOperationException($"Cannot get the value given a paddle location when no {nameof(Widget)} is attached.");
            }

            // With a zero-length range there is nothing to interpolate, so the minimum is returned
            // directly.
            if (ValueProvider.MinValue.Equals(ValueProvider.MaxValue))
            {
                return ValueProvider.MinValue;
            }

            // paddleMoveRange is the bounds length minus the paddle length, and paddleBegin is the
            // distance from the 0-position edge. For LeftToRight with bounds X 100, width 200,
            // paddle width 40 and top-left X 180, this gives range 160, begin 80 and t 0.5.
            float paddleMoveRange, paddleBegin;
            switch (PaddleDirection)
            {
                case PaddleDirection.LeftToRight:
                    {
                        paddleMoveRange = RectProvider.ScreenRect.Width - Widget.ScreenRect.Width;
                        paddleBegin = paddleTopLeft.X - RectProvider.ScreenRect.X;
                        break;
                    }
                case PaddleDirection.RightToLeft:
                    {
                        paddleMoveRange = RectProvider.ScreenRect.Width - Widget.ScreenRect.Width;
                        // Here the 0-position is the right edge. With bounds Right 300, a paddle
                        // width of 40 and top-left X 180, begin is 300 - 180 - 40 = 80.
                        paddleBegin = RectProvider.ScreenRect.Right - paddleTopLeft.X - Widget.ScreenRect.Width;
                        break;
                    }
                case PaddleDirection.TopToBottom:
                    {
                        paddleMoveRange = RectProvider.ScreenRect.Height - Widget.ScreenRect.Height;
                        paddleBegin = paddleTopLeft.Y - RectProvider.ScreenRect.Y;
                        break;
                    }
                case PaddleDirection.BottomToTop:
                    {
                        paddleMoveRange = RectProvider.ScreenRect.Height - Widget.ScreenRect.Height;
                        paddleBegin = RectProvider.ScreenRect.Bottom - paddleTopLeft.Y - Widget.ScreenRect.Height;
                        break;
                    }
                default:
                    {
                        throw new InvalidOperationException($"Unknown {nameof(PaddleDirection)} '{PaddleDirection}'.");
                    }
            }

            // When the paddle fills the whole bounds, the range is 0. A begin of 0 then gives 0/0
            // = NaN, which maps to the minimum.
            float t = paddleBegin / paddleMoveRange;
            if (float.IsNaN(t))
            {
                return ValueProvider.MinValue;
            }

            float value = Mathx.Lerp(ValueProvider.MinValue, ValueProvider.MaxValue, t);
            // A location beyond either end gives t outside 0..1. The result is clamped back into
            // min..max.
            return Mathx.Clamp(value, ValueProvider.MinValue, ValueProvider.MaxValue);
        }

        /// <summary>
        /// Called when the component has been activated.
        /// </summary>
        protected override void OnComponentActivated()
        {
            // Listening to the widget's own rect means anything else that moves the widget gets
            // overwritten on the next refresh. Refreshing here applies settings and provider
            // changes made while inactive.
            Widget.ScreenRectChanged += OnWidgetScreenRectChanged;
            RefreshWidgetScreenRect();
        }

        /// <summary>
        /// Called when the component has been deactivated.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            // Only the widget subscription is removed. The provider subscriptions stay in place,
            // and their refreshes are skipped while inactive.
            Widget.ScreenRectChanged -= OnWidgetScreenRectChanged;
        }

        private void OnWidgetScreenRectChanged(object sender, RectEventArgs e)
        {
            RefreshWidgetScreenRect();
        }

        private void OnProvidedScreenRectChanged(object sender, RectEventArgs e)
        {
            RefreshWidgetScreenRect();
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            RefreshWidgetScreenRect();
        }

        private void RefreshWidgetScreenRect()
        {
            // Each caller funnels through here, and while inactive nothing is placed.
            // OnComponentActivated calls this again so no change is lost.
            if (!IsActive)
            {
                return;
            }

            Rect bounds = RectProvider.ScreenRect;

            float min = ValueProvider.MinValue;
            float max = ValueProvider.MaxValue;
            // t is the value's fraction of the range. With min 0, max 10 and value 2.5, t is 0.25.
            // Equal min and max center the paddle at 0.5 instead of dividing by zero.
            float t = !min.Equals(max) ? Mathx.InverseLerp(ValueProvider.MinValue, ValueProvider.MaxValue, ValueProvider.Value) : 0.5f;

            // Both page rects start as the whole bounds, and each is trimmed below to the part on
            // one side of the paddle.
            Rect pageDecreaseRect = bounds;
            Rect pageIncreaseRect = bounds;
            switch (PaddleDirection)
            {
                case PaddleDirection.LeftToRight:
                    {
                        // bounds is overwritten in place, so after this call it holds the paddle
                        // rect, not the track.
                        CalculateRectValues(t, bounds.X, bounds.Width, out bounds.X, out bounds.Width);
                        pageDecreaseRect.Right = bounds.Left;
                        pageIncreaseRect.Left = bounds.Right;
                        break;
                    }
                case PaddleDirection.RightToLeft:
                    {
                        // The reversed directions use 1 - t so the minimum sits at the right or
                        // bottom edge. For the same reason, the decrease page lies after the
                        // paddle on screen.
                        CalculateRectValues(1 - t, bounds.X, bounds.Width, out bounds.X, out bounds.Width);
                        pageDecreaseRect.Left = bounds.Right;
                        pageIncreaseRect.Right = bounds.Left;
                        break;
                    }
                case PaddleDirection.TopToBottom:
                    {
                        CalculateRectValues(t, bounds.Y, bounds.Height, out bounds.Y, out bounds.Height);
                        pageDecreaseRect.Bottom = bounds.Top;
                        pageIncreaseRect.Top = bounds.Bottom;
                        break;
                    }
                case PaddleDirection.BottomToTop:
                    {
                        CalculateRectValues(1 - t, bounds.Y, bounds.Height, out bounds.Y, out bounds.Height);
                        pageDecreaseRect.Top = bounds.Bottom;
                        pageIncreaseRect.Bottom = bounds.Top;
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException($"Unknown {nameof(PaddleDirection)} '{PaddleDirection}'.");
                    }
            }

            // The widget rect is replaced outright. Any other placement of the widget does not
            // survive a refresh.
            Widget.ScreenRect = bounds;
            _pageDecreaseRect.ScreenRect = pageDecreaseRect;
            _pageIncreaseRect.ScreenRect = pageIncreaseRect;
        }

        /// <summary>
        /// Works on a single axis; the X and Width names also carry Y and Height for the vertical
        /// directions. With parentX 100, parentWidth 200, a paddle of 40 and t 0.25, the free
        /// length is 160, so outX is 140 and outWidth is 40.
        /// </summary>
        private void CalculateRectValues(float t, float parentX, float parentWidth, out float outX, out float outWidth)
        {
            float paddleSize = CalculatePaddleSize(parentWidth);
            // When the paddle is at least as long as the track, it takes the whole track and t is
            // ignored. The page rects then shrink to zero length.
            if (paddleSize >= parentWidth)
            {
                // Can't fit the whole paddle on our parent.
                outX = parentX;
                outWidth = parentWidth;
                return;
            }

            // Only the track left over after the paddle is spread across t. This keeps the
            // paddle's far edge inside the bounds when t is 1.
            parentWidth -= paddleSize;
            outX = parentX + parentWidth * t;
            outWidth = paddleSize;
        }

        /// <summary>
        /// Returns the paddle length in pixels along the active axis. The callers compare this
        /// against the track length.
        /// </summary>
        private float CalculatePaddleSize(float parentWidth)
        {
            switch (PaddleSizeMode)
            {
                case PaddleSizeMode.FixedPixel:
                    {
                        // Paddle size is a fixed number of pixels.
                        return PaddlePixelSize;
                    }
                case PaddleSizeMode.DynamicValue:
                    {
                        // Determine the scaling of the paddle size such that its pixels scale with the length of the value range.
                        // Add on size for the "minimum" portion of the paddle, the ValueSize portion where the paddle should have no affect on the value.
                        float valueScaledPaddleWidth = ValueProvider.MaxValue - ValueProvider.MinValue + PaddleValueSize;

                        // The minimum possible paddle size is the MinPaddlePixelSize. The paddle can always be made bigger - it just can't be made smaller.
                        return Mathx.Max(parentWidth * PaddleValueSize / valueScaledPaddleWidth, MinPaddlePixelSize);
                    }
                default:
                    {
                        throw new InvalidOperationException($"Unknown {nameof(PaddleSizeMode)} '{PaddleSizeMode}'.");
                    }
            }
        }
    }
}
