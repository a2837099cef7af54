namespace Halfling.Gui.Components.ScrollBars
{
    using System;
    using Halfling.Gui.Components.Rects;
    using Halfling.Gui.Components.Values;
    using Halfling.Geometry;
    using Halfling.Utilities;

    /// <summary>
    /// Provides paddle rect and dependent rect management based off of a range value and the provided rect for the background of the paddle.
    /// </summary>
    /// <example>
    /// For the simplest case of a horizontal <see cref="IScrollBar"/> using a background widget that needs a paddle provider:
    /// <code>
    /// var paddleRectController = new PaddleRectController(backgroundStateProvider, valueProvider);
    /// paddleRectController.PaddleDirection = PaddleDirection.LeftToRight;
    /// paddleRectController.PaddleSizeMode = PaddleSizeMode.DynamicValue;
    /// paddleRectController.PaddleValueSize = 1;
    /// paddleRectController.MinPaddlePixelSize = 16;
    /// paddleWidget.AddComponent(paddleRectController);
    /// 
    /// var decreasePageTrigger = new ActiveClickTrigger(paddleRectController.PageDecreaseRectProvider, Key.MouseLeft | Key.MouseRight, InputMode.Active);
    /// var increasePageTrigger = new ActiveClickTrigger(paddleRectController.PageIncreaseRectProvider, Key.MouseLeft | Key.MouseRight, InputMode.Active);
    /// </code>
    /// </example>
    public class PaddleRectController : WidgetComponent
    {
        #region Constructors

        public PaddleRectController(IRectProvider rectProvider, IRangedValueProvider<float> valueProvider)
        {
            if (rectProvider == null)
                throw new ArgumentNullException("rectProvider");

            if (valueProvider == null)
                throw new ArgumentNullException("valueProvider");

            RectProvider = rectProvider;
            ValueProvider = valueProvider;
            _pageDecreaseRect = new SimpleRectProvider(Rect.Zero, this);
            _pageIncreaseRect = new SimpleRectProvider(Rect.Zero, this);
            PageDecreaseRectProvider = new ReadOnlyRectProvider(_pageDecreaseRect);
            PageIncreaseRectProvider = new ReadOnlyRectProvider(_pageIncreaseRect);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the rect provider.
        /// </summary>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public IRectProvider RectProvider {
            get { return p_rectProvider; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value != p_rectProvider)
                {
                    if (p_rectProvider != null)
                        p_rectProvider.ScreenRectChanged -= OnProvidedScreenRectChanged;

                    p_rectProvider = value;
                    p_rectProvider.ScreenRectChanged += OnProvidedScreenRectChanged;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// Gets or sets the range value provider.
        /// </summary>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public IRangedValueProvider<float> ValueProvider {
            get { return p_valueProvider; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value != p_valueProvider)
                {
                    if (p_valueProvider != null)
                    {
                        p_valueProvider.ValueChanged -= OnValueChanged;
                        p_valueProvider.MinValueChanged -= OnValueChanged;
                        p_valueProvider.MaxValueChanged -= OnValueChanged;
                    }

                    p_valueProvider = value;
                    p_valueProvider.ValueChanged += OnValueChanged;
                    p_valueProvider.MinValueChanged += OnValueChanged;
                    p_valueProvider.MaxValueChanged += OnValueChanged;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="IRectProvider"/> for the value decreasing page scroll area.
        /// </summary>
        public IRectProvider PageDecreaseRectProvider { get; private set; }

        /// <summary>
        /// Gets the <see cref="IRectProvider"/> for the value increasing page scroll area.
        /// </summary>
        public IRectProvider PageIncreaseRectProvider { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="PaddleDirection"/> being used.
        /// </summary>
        /// <exception cref="NotSupportedException">If set to an unknown value.</exception>
        public PaddleDirection PaddleDirection {
            get { return p_paddleDirection; }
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
        /// Gets or sets the <see cref="PaddleSizeMode"/> being used.
        /// </summary>
        /// <exception cref="InvalidOperationException">If set to an unknown value.</exception>
        public PaddleSizeMode PaddleSizeMode {
            get { return p_paddleSizeMode; }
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
        /// Gets or sets the fixed pixel size of the paddle.
        /// </summary>
        public float PaddlePixelSize {
            get { return p_paddlePixelSize; }
            set
            {
                if (value != p_paddlePixelSize)
                {
                    p_paddlePixelSize = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// Gets or sets the dynamic value size of the paddle.
        /// This is used to determine the paddle size based on the range between
        /// <see cref="ValueProvider"/>'s <see cref="IMinValueProvider{T}.MinValue"/> and
        /// <see cref="IMaxValueProvider{T}.MaxValue"/>. If PaddleValueSize is 0,
        /// <see cref="MinPaddlePixelSize"/> will be used instead.
        /// </summary>
        public float PaddleValueSize {
            get { return p_paddleValueSize; }
            set
            {
                if (value != p_paddleValueSize)
                {
                    p_paddleValueSize = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum pixel size for the paddle.
        /// This is only used when <see cref="PaddleSizeMode"/> is <see cref="PaddleSizeMode.DynamicValue"/>.
        /// </summary>
        public float MinPaddlePixelSize {
            get { return p_minPaddlePixelSize; }
            set
            {
                if (value != p_minPaddlePixelSize)
                {
                    p_minPaddlePixelSize = value;
                    RefreshWidgetScreenRect();
                }
            }
        }

        #endregion

        #region Methods

        public void CopySettingsFrom(PaddleRectController other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            PaddleDirection = other.PaddleDirection;
            PaddleSizeMode = other.PaddleSizeMode;
            PaddlePixelSize = other.PaddlePixelSize;
            PaddleValueSize = other.PaddleValueSize;
            MinPaddlePixelSize = other.MinPaddlePixelSize;
        }

        public float GetValueFromPaddleLocation(Vector2D paddleTopLeft)
        {
            if (Widget == null)
                throw new InvalidOperationException("Cannot get the value given a paddle location when no Widget is attached.");

            // If the min and max values are the same, no movement can be done so just use the min value.
            if (ValueProvider.MinValue == ValueProvider.MaxValue)
                return ValueProvider.MinValue;

            float paddleFilledX;
            float paddleFullX;

            var widgetTopLeft = paddleTopLeft;

            switch (PaddleDirection)
            {
                case PaddleDirection.LeftToRight:
                    paddleFullX = RectProvider.ScreenRect.Width - Widget.ScreenRect.Width;
                    paddleFilledX = widgetTopLeft.X - RectProvider.ScreenRect.X;
                    break;
                case PaddleDirection.RightToLeft:
                    paddleFullX = RectProvider.ScreenRect.Width - Widget.ScreenRect.Width;
                    paddleFilledX = RectProvider.ScreenRect.Right - widgetTopLeft.X - Widget.ScreenRect.Width;
                    break;
                case PaddleDirection.TopToBottom:
                    paddleFullX = RectProvider.ScreenRect.Height - Widget.ScreenRect.Height;
                    paddleFilledX = widgetTopLeft.Y - RectProvider.ScreenRect.Y;
                    break;
                case PaddleDirection.BottomToTop:
                    paddleFullX = RectProvider.ScreenRect.Height - Widget.ScreenRect.Height;
                    paddleFilledX = RectProvider.ScreenRect.Bottom - widgetTopLeft.Y - Widget.ScreenRect.Height;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown PaddleDirection '{0}'.", PaddleDirection));
            }

            // Apply a range 0 - 1 to the value given what is filled vs what is full of the paddle/track.
            // Then lerp that probability value between the min/max to obtain the value for that location.
            // This is the inverse of RefreshWidgetScreenRect.
            var probability = paddleFilledX / paddleFullX;

            // If a NaN results from that calculation, just default to minimum.
            // Example of this is when the min/max are the same, so the paddle is the only size of the full background.
            // 0 / 0 = NaN
            if (float.IsNaN(probability))
                return ValueProvider.MinValue;

            var value = Mathx.Lerp(ValueProvider.MinValue, ValueProvider.MaxValue, probability);
            return Mathx.Clamp(value, ValueProvider.MinValue, ValueProvider.MaxValue);
        }

        protected override void OnComponentActivated()
        {
            Widget.ScreenRectChanged += OnWidgetScreenRectChanged;
            RefreshWidgetScreenRect();
        }

        protected override void OnComponentDeactivated()
        {
            Widget.ScreenRectChanged -= OnWidgetScreenRectChanged;
        }

        private void OnWidgetScreenRectChanged(object sender, RectEventArgs e)
        {
            // The Widget screen rect was set, so update this controller's rect.
            RefreshWidgetScreenRect();
        }

        private void OnProvidedScreenRectChanged(object sender, RectEventArgs e)
        {
            // The provided rect screen rect was set, so update this controller's rect.
            RefreshWidgetScreenRect();
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            // The value was changed.
            // It or the min or max could mean that the screen rect needs to change,
            // so recalculate the rect.
            RefreshWidgetScreenRect();
        }

        private void RefreshWidgetScreenRect()
        {
            if (IsActive == false)
                return;

            var parentRect = RectProvider.ScreenRect;

            var min = ValueProvider.MinValue;
            var max = ValueProvider.MaxValue;

            // If min == max, we should just default to 1/2 (see below).
            // This could occur if max and min are the same value.
            // We don't want to have extra checks in our rect position calculations (see below)
            // so save them the trouble by using that.
            float parentScale;

            if (min != max)
                parentScale = Mathx.InverseLerp(ValueProvider.MinValue, ValueProvider.MaxValue, ValueProvider.Value);
            else
                parentScale = 1 / 2f;

            var decreasePageRect = parentRect;
            var increasePageRect = parentRect;

            switch (PaddleDirection)
            {
                case PaddleDirection.LeftToRight:
                    CalculateRectValues(parentScale, parentRect.X, parentRect.Width, out parentRect.X, out parentRect.Width);
                    // Page decrease rect should be inside of our parent rect (track),
                    // that goes from the left to where our calculated screen rect starts.
                    // Similar but on the other side for page increase rect.
                    decreasePageRect.Right = parentRect.Left;
                    increasePageRect.Left = parentRect.Right;
                    break;
                case PaddleDirection.RightToLeft:
                    CalculateRectValues(1 - parentScale, parentRect.X, parentRect.Width, out parentRect.X, out parentRect.Width);
                    decreasePageRect.Left = parentRect.Right;
                    increasePageRect.Right = parentRect.Left;
                    break;
                case PaddleDirection.TopToBottom:
                    CalculateRectValues(parentScale, parentRect.Y, parentRect.Height, out parentRect.Y, out parentRect.Height);
                    decreasePageRect.Bottom = parentRect.Top;
                    increasePageRect.Top = parentRect.Bottom;
                    break;
                case PaddleDirection.BottomToTop:
                    CalculateRectValues(1 - parentScale, parentRect.Y, parentRect.Height, out parentRect.Y, out parentRect.Height);
                    decreasePageRect.Top = parentRect.Bottom;
                    increasePageRect.Bottom = parentRect.Top;
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unknown PaddleDirection '{0}'.", PaddleDirection));
            }

            Widget.ScreenRect = parentRect;
            _pageDecreaseRect.ScreenRect = decreasePageRect;
            _pageIncreaseRect.ScreenRect = increasePageRect;
        }

        private void CalculateRectValues(float t, float parentX, float parentWidth, out float outX, out float outWidth)
        {
            var width = CalculatePaddleSize(parentWidth);

            // If the paddle size is equal or larger than the parent width,
            // then there isn't enough room to slide it so just used the parent widget dimensions.
            if (width >= parentWidth)
            {
                outX = parentX;
                outWidth = parentWidth;
                return;
            }

            parentWidth -= width;
            outX = parentX + (parentWidth * t);
            outWidth = width;
        }

        private float CalculatePaddleSize(float parentWidth)
        {
            switch (PaddleSizeMode)
            {
                case PaddleSizeMode.FixedPixel:
                    return PaddlePixelSize;
                case PaddleSizeMode.DynamicValue:
                    // If there is a padding on the max value, we want to include that for the total value range.
                    float total = ValueProvider.MaxValue - ValueProvider.MinValue + PaddleValueSize;
                    if (total == 0)
                        return MinPaddlePixelSize;
                    return Math.Max(parentWidth * PaddleValueSize / total, MinPaddlePixelSize);
                default:
                    throw new InvalidOperationException(string.Format("Unknown PaddleSizeMode '{0}'.", PaddleSizeMode));
            }
        }

        #endregion

        #region Fields

        private readonly SimpleRectProvider _pageDecreaseRect;
        private readonly SimpleRectProvider _pageIncreaseRect;
        private IRectProvider p_rectProvider;
        private IRangedValueProvider<float> p_valueProvider;
        private PaddleDirection p_paddleDirection;
        private PaddleSizeMode p_paddleSizeMode;
        private float p_paddlePixelSize = 24f;
        private float p_paddleValueSize = 1f;
        private float p_minPaddlePixelSize = 24f;

        #endregion
    }
}
