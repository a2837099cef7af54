/*
 * Derives a rect from another provider's screen rect, shrunk along each axis by a float value's
 * position within its min/max range, as used for progress-bar-like fills. It subscribes to the
 * rect provider's ScreenRectChanged event and to the value provider's ValueChanged,
 * MinValueChanged and MaxValueChanged events. Any of those events, or a change of fill mode, calls
 * RefreshScreenRect. RefreshScreenRect computes each axis independently through GetLeftAndRight
 * and GetTopAndBottom and assigns the result to ScreenRect. ScreenRect raises its change events
 * only when the new rect differs from the stored one.
 */
using System;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Values;

namespace Halfling.Gui.Components.Rects
{
    public partial class FilledRectProvider
    {
        public event EventHandler<RectEventArgs> ScreenRectChanged;

        public event EventHandler<RectEventArgs> ScreenRectLocationChanged;

        public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

        public Rect ScreenRect
        {
            get => p_screenRect;
            // ScreenRectChanged is always raised first. The location and size events follow only
            // for the parts that differ. Every event carries both the new and the old rect, so a
            // move that keeps the size raises ScreenRectChanged and ScreenRectLocationChanged but
            // not ScreenRectSizeChanged.
            private set
            {
                if (!value.Equals(p_screenRect))
                {
                    Rect oldRect = p_screenRect;
                    p_screenRect = value;
                    ScreenRectChanged?.Invoke(this, new RectEventArgs(ScreenRect, oldRect));
                    if (!oldRect.Location.Equals(value.Location))
                        ScreenRectLocationChanged?.Invoke(this, new RectEventArgs(ScreenRect, oldRect));
                    if (!oldRect.Size.Equals(value.Size))
                        ScreenRectSizeChanged?.Invoke(this, new RectEventArgs(ScreenRect, oldRect));
                }
            }
        }

        public IRectProvider RectProvider
        {
            get => p_rectProvider;
            set
            {
                // Null is rejected, so after construction RefreshScreenRect always has a source
                // rect. Assigning the current instance again is a no-op.
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value != p_rectProvider)
                {
                    // The handler is detached from the old provider before the swap, so later
                    // changes on the old provider stop triggering refreshes. The event name string
                    // must match the provider's event name for WeakEventHandler to find it.
                    if (p_rectProvider != null)
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider,
                            "ScreenRectChanged", OnProvidedScreenRectChanged);

                    p_rectProvider = value;

                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider,
                        "ScreenRectChanged", OnProvidedScreenRectChanged);
                    // The derived rect is recomputed at once, so ScreenRect reflects the new
                    // source without waiting for its next change event.
                    RefreshScreenRect();
                }
            }
        }

        public IRangedValueProvider<float> ValueProvider
        {
            get => p_valueProvider;
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value != p_valueProvider)
                {
                    // All three events feed the same handler, because a change to the value, the
                    // minimum or the maximum each moves the fraction used for the fill.
                    if (p_valueProvider != null)
                    {
                        WeakEventHandler.Unsubscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(
                            p_valueProvider, "ValueChanged", OnValueChanged);
                        WeakEventHandler.Unsubscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(
                            p_valueProvider, "MinValueChanged", OnValueChanged);
                        WeakEventHandler.Unsubscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(
                            p_valueProvider, "MaxValueChanged", OnValueChanged);
                    }

                    p_valueProvider = value;

                    WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider,
                        "ValueChanged", OnValueChanged);
                    WeakEventHandler.Subscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(
                        p_valueProvider, "MinValueChanged", OnValueChanged);
                    WeakEventHandler.Subscribe<IRangedValueProvider<float>, ValueChangedEventArgs<float>>(
                        p_valueProvider, "MaxValueChanged", OnValueChanged);
                    RefreshScreenRect();
                }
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

        /// <summary>
        /// The fill modes are set before the providers so that the refreshes triggered by the
        /// property setters switch on defined modes. The defaults are left-to-right horizontally
        /// and always full vertically.
        /// </summary>
        public FilledRectProvider(IRectProvider rectProvider, IRangedValueProvider<float> valueProvider)
        {
            p_hFillMode = HorizontalFillMode.LeftToRight;
            p_vFillMode = VerticalFillMode.AlwaysFull;

            if (rectProvider == null)
                throw new ArgumentNullException("rectProvider");
            if (valueProvider == null)
                throw new ArgumentNullException("valueProvider");

            // The RectProvider setter's refresh returns early, because ValueProvider is still null
            // at that point. The first real computation happens when ValueProvider is assigned.
            RectProvider = rectProvider;
            ValueProvider = valueProvider;

            RefreshScreenRect();
        }

        /// <summary>
        /// Only the two fill modes are copied. Each setter refreshes only if its mode actually
        /// changes, and the providers stay as they are.
        /// </summary>
        public void CopySettingsFrom(FilledRectProvider other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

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
            // This guard covers the construction window, when only one of the providers has been
            // assigned yet.
            if (RectProvider == null || ValueProvider == null)
                return;

            Rect providedRect = RectProvider.ScreenRect;
            // The resulting fraction multiplies the provided width and height in the helpers. A
            // fraction of 0 gives an empty span on a filling axis, and 1 gives the full span.
            float valuePercent = Mathx.InverseLerp(ValueProvider.MinValue, ValueProvider.MaxValue,
                ValueProvider.Value);

            GetLeftAndRight(out float left, out float right, providedRect.Left, providedRect.Right, valuePercent,
                HorizontalFillMode);
            GetTopAndBottom(out float top, out float bottom, providedRect.Top, providedRect.Bottom, valuePercent,
                VerticalFillMode);
            ScreenRect = Rect.FromEdges(left, top, right, bottom);
        }

        /// <summary>
        /// Computes the horizontal edges for one fill mode. Undefined enum values throw
        /// NotSupportedException.
        /// </summary>
        private static void GetLeftAndRight(out float left, out float right, float providedLeft, float providedRight,
            float value, HorizontalFillMode fillMode)
        {
            switch (fillMode)
            {
                case HorizontalFillMode.AlwaysFull:
                    left = providedLeft;
                    right = providedRight;
                    break;
                case HorizontalFillMode.LeftToRight:
                    left = providedLeft;
                    // For example, provided edges 100 and 300 with a value of 0.25 give left 100
                    // and right 100 + 200 * 0.25 = 150.
                    right = providedLeft + (providedRight - providedLeft) * value;
                    break;
                case HorizontalFillMode.RightToLeft:
                    right = providedRight;
                    // The fill is anchored on the right edge. Edges 100 and 300 with a value of
                    // 0.25 give left 300 - 50 = 250.
                    left = providedRight - (providedRight - providedLeft) * value;
                    break;
                case HorizontalFillMode.CenterOut:
                    // The span is centered on the midpoint. Edges 100 and 300 with a value of 0.5
                    // give width 100, a midpoint of 200, left 150 and right 250.
                    float width = (providedRight - providedLeft) * value;
                    left = (providedLeft + providedRight) / 2f - width / 2f;
                    right = left + width;
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unknown HorizontalFillMode '{0}'.", fillMode));
            }
        }

        /// <summary>
        /// Mirrors GetLeftAndRight on the vertical axis, with top in place of left and bottom in
        /// place of right.
        /// </summary>
        private static void GetTopAndBottom(out float top, out float bottom, float providedTop, float providedBottom,
            float value, VerticalFillMode fillMode)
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
                    // The fill is anchored on the bottom edge. Top 0 and bottom 40 with a value of
                    // 0.25 give bottom 40 and top 40 - 10 = 30.
                    top = providedBottom - (providedBottom - providedTop) * value;
                    break;
                case VerticalFillMode.CenterOut:
                    // The span is centered vertically. Top 0 and bottom 40 with a value of 0.5
                    // give height 20, top 10 and bottom 30.
                    float height = (providedBottom - providedTop) * value;
                    top = (providedTop + providedBottom) / 2f - height / 2f;
                    bottom = top + height;
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unknown VerticalFillMode '{0}'.", fillMode));
            }
        }
    }
}
