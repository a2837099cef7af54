/*
 * Derives a rectangle that covers part of a source rectangle in proportion to a ranged float
 * value. The value's position between its minimum and maximum becomes a fraction. Each axis's fill
 * mode then decides which edges stay fixed and which move. Changes to the source rectangle, to the
 * value, minimum or maximum, or to either fill mode all lead into RefreshScreenRect. It rebuilds
 * the rectangle, and change events are raised only when the result differs from the previous one.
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
            private set
            {
                // Equal rectangles are dropped, so repeated refreshes with unchanged inputs raise
                // no events. When the rectangle does change, the general event fires first. The
                // location and size events then fire only for the parts that moved, and each
                // carries the new and the old rectangle.
                if (!value.Equals(p_screenRect))
                {
                    Rect old = p_screenRect;
                    p_screenRect = value;

                    ScreenRectChanged?.Invoke(this, new RectEventArgs(ScreenRect, old));

                    if (!(old.Location.Equals(value.Location)))
                    {
                        ScreenRectLocationChanged?.Invoke(this, new RectEventArgs(ScreenRect, old));
                    }

                    if (!(old.Size.Equals(value.Size)))
                    {
                        ScreenRectSizeChanged?.Invoke(this, new RectEventArgs(ScreenRect, old));
                    }
                }
            }
        }

        public IRectProvider RectProvider
        {
            get => p_rectProvider;
            set
            {
                // A null provider is rejected, and setting the same instance again does nothing,
                // so the subscription below is never doubled.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                else if (!ReferenceEquals(value, p_rectProvider))
                {
                    // The old provider's weak handler is detached before the field is replaced, so
                    // the previous source can no longer trigger refreshes. The unsubscribe lambda
                    // given to WeakEventHandler reads p_rectProvider when it runs, not when it is
                    // created.
                    if (p_rectProvider != null)
                    {
                        p_rectProvider.ScreenRectChanged -= _onProvidedScreenRectChanged;
                        _onProvidedScreenRectChanged = null;
                    }
                    p_rectProvider = value;
                    _onProvidedScreenRectChanged = WeakEventHandler<RectEventArgs>.Create(
                        OnProvidedScreenRectChanged,
                        e => p_rectProvider.ScreenRectChanged -= e
                    );
                    p_rectProvider.ScreenRectChanged += _onProvidedScreenRectChanged;
                    // Recomputing here makes the new source take effect at once rather than on its
                    // next change event.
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
                {
                    throw new ArgumentNullException(nameof(value));
                }
                else if (!ReferenceEquals(value, p_valueProvider))
                {
                    if (p_valueProvider != null)
                    {
                        p_valueProvider.ValueChanged -= _onValueChanged;
                        p_valueProvider.MinValueChanged -= _onValueChanged;
                        p_valueProvider.MaxValueChanged -= _onValueChanged;
                        _onValueChanged = null;
                    }
                    p_valueProvider = value;
                    // One weak handler serves all three events, so a change to the value, the
                    // minimum or the maximum leads to the same full recomputation.
                    _onValueChanged = WeakEventHandler<ValueChangedEventArgs<float>>.Create(
                        OnValueChanged,
                        e =>
                        {
                            p_valueProvider.ValueChanged -= e;
                            p_valueProvider.MinValueChanged -= e;
                            p_valueProvider.MaxValueChanged -= e;
                        }
                    );
                    p_valueProvider.ValueChanged += _onValueChanged;
                    p_valueProvider.MinValueChanged += _onValueChanged;
                    p_valueProvider.MaxValueChanged += _onValueChanged;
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

        public FilledRectProvider(IRectProvider rectProvider, IRangedValueProvider<float> valueProvider)
        {
            // Only the horizontal mode gets an explicit start value; the vertical mode keeps its
            // field's default until it is set.
            p_hFillMode = HorizontalFillMode.LeftToRight;

            if (rectProvider == null)
            {
                throw new ArgumentNullException(nameof(rectProvider));
            }
            if (valueProvider == null)
            {
                throw new ArgumentNullException(nameof(valueProvider));
            }

            // The order matters because of the early return in RefreshScreenRect. Setting
            // RectProvider while ValueProvider is still null skips the calculation, and the first
            // real rectangle is computed once ValueProvider is assigned.
            RectProvider = rectProvider;
            ValueProvider = valueProvider;

            RefreshScreenRect();
        }

        /// <summary>
        /// Copies only the two fill modes, not the providers. Each setter recomputes the rectangle
        /// only if its mode actually changes.
        /// </summary>
        public void CopySettingsFrom(FilledRectProvider other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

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
            if (RectProvider == null || ValueProvider == null)
            {
                // Not all properties are set yet, so don't attempt to calculate the screen rect
                return;
            }

            Rect providedRect = RectProvider.ScreenRect;
            // InverseLerp gives the value's relative position between MinValue and MaxValue, and
            // both axes use the result as their fill fraction. For example, min 0, max 200 and
            // value 50 give 0.25.
            float scaledValue = Mathx.InverseLerp(ValueProvider.MinValue, ValueProvider.MaxValue, ValueProvider.Value);

            GetLeftAndRight(
                out float left, out float right,
                providedRect.Left, providedRect.Right, scaledValue,
                HorizontalFillMode
            );

            GetTopAndBottom(
                out float top, out float bottom,
                providedRect.Top, providedRect.Bottom, scaledValue,
                VerticalFillMode
            );

            // Assigning through the ScreenRect setter, rather than the field, is what raises the
            // change events.
            ScreenRect = Rect.FromEdges(left, top, right, bottom);
        }

        /// <summary>
        /// AlwaysFull ignores the fraction, the directional modes pin one edge and move the other,
        /// and CenterOut keeps the midpoint fixed. With left 10, right 110 and fraction 0.25,
        /// LeftToRight gives 10 to 35 and RightToLeft gives 85 to 110. CenterOut gives a width of
        /// 25 around midpoint 60, so 47.5 to 72.5.
        /// </summary>
        private static void GetLeftAndRight(
            out float left, out float right,
            float providedLeft, float providedRight,
            float value,
            HorizontalFillMode fillMode
        )
        {
            switch (fillMode)
            {
                case HorizontalFillMode.AlwaysFull:
                    {
                        left = providedLeft;
                        right = providedRight;
                        break;
                    }
                case HorizontalFillMode.LeftToRight:
                    {
                        left = providedLeft;
                        right = providedLeft + (providedRight - providedLeft) * value;
                        break;
                    }
                case HorizontalFillMode.RightToLeft:
                    {
                        right = providedRight;
                        left = providedRight - (providedRight - providedLeft) * value;
                        break;
                    }
                case HorizontalFillMode.CenterOut:
                    {
                        float sz = (providedRight - providedLeft) * value;
                        left = (providedLeft + providedRight) / 2 - sz / 2;
                        right = left + sz;
                        break;
                    }
                default:
                    {
                        // Any enum value outside the four handled modes, such as an integer cast
                        // to the enum, stops the refresh with an exception instead of producing a
                        // rectangle.
                        throw new NotSupportedException($"Unknown {nameof(HorizontalFillMode)} '{fillMode}'.");
                    }
            }
        }

        /// <summary>
        /// Vertical counterpart of GetLeftAndRight, using top and bottom in place of left and
        /// right. With top 0, bottom 40 and fraction 0.5, TopToBottom gives 0 to 20 and BottomToTop
        /// gives 20 to 40. CenterOut gives a height of 20 around midpoint 20, so 10 to 30.
        /// </summary>
        private static void GetTopAndBottom(
            out float top, out float bottom,
            float providedTop, float providedBottom,
            float value,
            VerticalFillMode fillMode
        )
        {
            switch (fillMode)
            {
                case VerticalFillMode.AlwaysFull:
                    {
                        top = providedTop;
                        bottom = providedBottom;
                        break;
                    }
                case VerticalFillMode.TopToBottom:
                    {
                        top = providedTop;
                        bottom = providedTop + (providedBottom - providedTop) * value;
                        break;
                    }
                case VerticalFillMode.BottomToTop:
                    {
                        bottom = providedBottom;
                        top = providedBottom - (providedBottom - providedTop) * value;
                        break;
                    }
                case VerticalFillMode.CenterOut:
                    {
                        float sz = (providedBottom - providedTop) * value;
                        top = (providedTop + providedBottom) / 2 - sz / 2;
                        bottom = top + sz;
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException($"Unknown {nameof(VerticalFillMode)} '{fillMode}'.");
                    }
            }
        }
    }
}
