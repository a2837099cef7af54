/*
 * Splits an outer rect, taken from another provider, into an inner rect and a remainder rect. The
 * inner rect has a set size and is placed by InnerRectMode; the remainder rect covers the space
 * left beside it. RefreshRect runs whenever the outer rect or a layout setting changes. It shrinks
 * the outer rect by BorderPadding, places and optionally clips the inner rect, then writes the
 * inner rect to _rect and the padded remainder to _remainderRect. The inner rect is exposed
 * through this type's IRectProvider members, which forward to _rect, and the remainder through the
 * read-only RemainderRectProvider. The type also reports a desired width and height: the inner
 * size plus border padding, combined per mode with the desired size of whatever fills the
 * remainder. These values are cached behind dirty flags that setters and the remainder contents'
 * events reset.
 */
using System;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Rects
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class InnerRectProvider : IRectProvider, IDesiredSizeProvider
    {
        #region Events

        /// <summary>
        /// Handlers are stored on _rect itself, so they fire whenever RefreshRect assigns a
        /// different inner rect to _rect.ScreenRect.
        /// </summary>
        event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
        {
            add => _rect.ScreenRectChanged += value;
            remove => _rect.ScreenRectChanged -= value;
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
        {
            add => _rect.ScreenRectLocationChanged += value;
            remove => _rect.ScreenRectLocationChanged -= value;
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
        {
            add => _rect.ScreenRectSizeChanged += value;
            remove => _rect.ScreenRectSizeChanged -= value;
        }

        #endregion

        #region Properties

        public Rect ScreenRect => _rect.ScreenRect;

        public IRectProvider OuterRectProvider
        {
            get => p_outerRectProvider;
            set
            {
                // Null is rejected because RefreshRect reads OuterRectProvider.ScreenRect without
                // a check.
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value != p_outerRectProvider)
                {
                    // The old subscription is removed before the swap, so only the current outer
                    // provider drives RefreshRect.
                    if (p_outerRectProvider != null)
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_outerRectProvider,
                            "ScreenRectChanged", OnOuterRectChanged);

                    p_outerRectProvider = value;

                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_outerRectProvider, "ScreenRectChanged",
                        OnOuterRectChanged);
                    RefreshRect();
                }
            }
        }

        /// <summary>
        /// Unlike the outer provider, this may be null. Null means the desired size is just the
        /// inner size plus border padding.
        /// </summary>
        public IDesiredSizeProvider RemainderContentsDesiredSizeProvider
        {
            get => p_remaiderContentsDesiredSizeProvider;
            set
            {
                if (value != p_remaiderContentsDesiredSizeProvider)
                {
                    if (p_remaiderContentsDesiredSizeProvider != null)
                    {
                        WeakEventHandler.Unsubscribe<IDesiredSizeProvider, EventArgs>(
                            p_remaiderContentsDesiredSizeProvider, "DesiredScreenWidthPotentiallyChanged",
                            OnRemainderContentsDesiredWidthPotentiallyChanged);
                        WeakEventHandler.Unsubscribe<IDesiredSizeProvider, EventArgs>(
                            p_remaiderContentsDesiredSizeProvider, "DesiredScreenHeightPotentiallyChanged",
                            OnRemainderContentsDesiredHeightPotentiallyChanged);
                    }

                    p_remaiderContentsDesiredSizeProvider = value;
                    if (p_remaiderContentsDesiredSizeProvider != null)
                    {
                        WeakEventHandler.Subscribe<IDesiredSizeProvider, EventArgs>(
                            p_remaiderContentsDesiredSizeProvider, "DesiredScreenWidthPotentiallyChanged",
                            OnRemainderContentsDesiredWidthPotentiallyChanged);
                        WeakEventHandler.Subscribe<IDesiredSizeProvider, EventArgs>(
                            p_remaiderContentsDesiredSizeProvider, "DesiredScreenHeightPotentiallyChanged",
                            OnRemainderContentsDesiredHeightPotentiallyChanged);
                    }

                    // Both axes are invalidated because the contribution of the remainder contents
                    // changes on both.
                    InvalidateDesiredSizes();
                }
            }
        }

        [Serialize(Optional = true)]
        public Vector2D InnerRectSize
        {
            get => p_innerRectSize;
            set
            {
                // The rect is refreshed before invalidating, and only the axis whose size changed
                // is invalidated. Going from (32, 32) to (48, 32) raises only the width
                // notification.
                if (!value.Equals(p_innerRectSize))
                {
                    Vector2D oldSize = p_innerRectSize;
                    p_innerRectSize = value;
                    RefreshRect();

                    if (!oldSize.X.Equals(value.X))
                        InvalidateDesiredWidth();
                    if (!oldSize.Y.Equals(value.Y))
                        InvalidateDesiredHeight();
                }
            }
        }

        [Serialize(Optional = true, Write = false)]
        public float InnerRectWidth
        {
            // Both setters rebuild InnerRectSize, so one-axis edits go through the same refresh
            // and per-axis invalidation.
            get => InnerRectSize.X;
            set => InnerRectSize = new Vector2D(value, InnerRectSize.Y);
        }

        [Serialize(Optional = true, Write = false)]
        public float InnerRectHeight
        {
            get => InnerRectSize.Y;
            set => InnerRectSize = new Vector2D(InnerRectSize.X, value);
        }

        [Serialize(Optional = true)]
        public InnerRectMode InnerRectMode
        {
            get => p_innerRectMode;
            set
            {
                // A mode change alters both the placement and the rule for combining desired
                // sizes, so both are redone.
                if (value != p_innerRectMode)
                {
                    p_innerRectMode = value;
                    InvalidateDesiredSizes();
                    RefreshRect();
                }
            }
        }

        [Serialize(Optional = true)]
        public Borders BorderPadding
        {
            get => p_borderPadding;
            set
            {
                if (!value.Equals(p_borderPadding))
                {
                    Borders oldPad = p_borderPadding;
                    p_borderPadding = value;

                    RefreshRect();

                    // Only the sums of opposite sides feed the desired size. Changing left 4 and
                    // right 6 to left 6 and right 4 keeps the sum at 10, so the rect refreshes but
                    // no width notification is raised.
                    if (!(oldPad.Left + oldPad.Right).Equals(value.Left + value.Right))
                        InvalidateDesiredWidth();
                    if (!(oldPad.Top + oldPad.Bottom).Equals(value.Top + value.Bottom))
                        InvalidateDesiredHeight();
                }
            }
        }

        [Serialize(Optional = true)]
        public Borders RemainderPadding
        {
            get => p_remainderPadding;
            set
            {
                // RemainderPadding and ClipInnerRect appear only in RefreshRect, so changing
                // either just refreshes the rects without touching the desired-size cache.
                if (!value.Equals(p_remainderPadding))
                {
                    p_remainderPadding = value;
                    RefreshRect();
                }
            }
        }

        [Serialize(Optional = true)]
        public bool ClipInnerRect
        {
            get => p_clipInnerRect;
            set
            {
                if (value != p_clipInnerRect)
                {
                    p_clipInnerRect = value;
                    RefreshRect();
                }
            }
        }

        #endregion

        /// <summary>
        /// The dirty flags start true so the first read of either desired size computes it. The
        /// defaults are a 32 by 32 inner rect anchored on the left.
        /// </summary>
        public InnerRectProvider(IRectProvider outerRectProvider)
        {
            _needsRefreshDesiredWidth = true;
            _needsRefreshDesiredHeight = true;
            p_innerRectSize = new Vector2D(32f, 32f);
            p_innerRectMode = InnerRectMode.Left;

            if (outerRectProvider == null)
                throw new ArgumentNullException("outerRectProvider");

            // Both backing providers must exist before OuterRectProvider is assigned, because that
            // setter runs RefreshRect, which writes to them. RemainderRectProvider wraps
            // _remainderRect so callers outside this type get it only as ReadOnlyRectProvider.
            _rect = new SimpleRectProvider(Rect.Zero, this);
            _remainderRect = new SimpleRectProvider(Rect.Zero, this);

            RemainderRectProvider = new ReadOnlyRectProvider(_remainderRect);

            OuterRectProvider = outerRectProvider;
        }

        /// <summary>
        /// Copies the five layout settings in order through their setters, so each changed one
        /// refreshes and invalidates as usual. The outer provider and the remainder contents
        /// provider are not copied.
        /// </summary>
        public void CopySettingsFrom(InnerRectProvider other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            InnerRectSize = other.InnerRectSize;
            InnerRectMode = other.InnerRectMode;
            BorderPadding = other.BorderPadding;
            RemainderPadding = other.RemainderPadding;
            ClipInnerRect = other.ClipInnerRect;
        }

        #region Event Handlers

        private void OnOuterRectChanged(object sender, RectEventArgs e)
        {
            RefreshRect();
        }

        #endregion

        #region IDesiredSizeProvider

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
        {
            add => e_desiredScreenWidthPotentiallyChanged += value;
            remove => e_desiredScreenWidthPotentiallyChanged -= value;
        }

        /// <summary>
        /// Lazily computed and cached until InvalidateDesiredWidth sets the flag again. The base
        /// value is the inner width plus the left and right border padding. With remainder
        /// contents, modes where the remainder sits beside the inner rect horizontally add the two
        /// widths. Modes where they stack vertically or overlap take the larger width. Fill and the
        /// top and bottom stretch modes use the remainder's width alone. For example, an inner
        /// width of 32 with padding of 4 and 4 gives 40; a remainder width of 100 then gives 140
        /// for Left and 100 for Top or Center.
        /// </summary>
        float IDesiredSizeProvider.DesiredScreenWidth
        {
            get
            {
                if (_needsRefreshDesiredWidth)
                {
                    p_desiredScreenWidth = InnerRectWidth + BorderPadding.Left + BorderPadding.Right;

                    if (RemainderContentsDesiredSizeProvider != null)
                    {
                        float remainderDesiredWidth = RemainderContentsDesiredSizeProvider.DesiredScreenWidth;
                        switch (InnerRectMode)
                        {
                            case InnerRectMode.Fill:
                                p_desiredScreenWidth = remainderDesiredWidth;
                                break;
                            case InnerRectMode.TopLeft:
                            case InnerRectMode.TopRight:
                            case InnerRectMode.BottomLeft:
                            case InnerRectMode.BottomRight:
                                p_desiredScreenWidth += remainderDesiredWidth;
                                break;
                            case InnerRectMode.Top:
                            case InnerRectMode.Bottom:
                                p_desiredScreenWidth = Mathx.Max(p_desiredScreenWidth, remainderDesiredWidth);
                                break;
                            case InnerRectMode.Left:
                            case InnerRectMode.Right:
                                p_desiredScreenWidth += remainderDesiredWidth;
                                break;
                            case InnerRectMode.Center:
                                p_desiredScreenWidth = Mathx.Max(p_desiredScreenWidth, remainderDesiredWidth);
                                break;
                            case InnerRectMode.LeftStretch:
                            case InnerRectMode.RightStretch:
                                p_desiredScreenWidth += remainderDesiredWidth;
                                break;
                            case InnerRectMode.TopStretch:
                            case InnerRectMode.BottomStretch:
                                p_desiredScreenWidth = remainderDesiredWidth;
                                break;
                            default:
                                throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.",
                                    InnerRectMode));
                        }
                    }

                    // The flag is cleared only after a successful computation. An unknown mode
                    // throws and leaves the cache dirty.
                    _needsRefreshDesiredWidth = false;
                }

                return p_desiredScreenWidth;
            }
        }

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
        {
            add => e_desiredScreenHeightPotentiallyChanged += value;
            remove => e_desiredScreenHeightPotentiallyChanged -= value;
        }

        /// <summary>
        /// Mirrors DesiredScreenWidth with the axes swapped. Modes that stack the remainder above
        /// or below add the heights. Left, Right and Center take the larger height. Fill and the
        /// left and right stretch modes use the remainder's height alone. For example, an inner
        /// height of 32 with padding of 4 and 4 and a remainder height of 60 gives 100 for Top and
        /// 60 for Left.
        /// </summary>
        float IDesiredSizeProvider.DesiredScreenHeight
        {
            get
            {
                if (_needsRefreshDesiredHeight)
                {
                    p_desiredScreenHeight = InnerRectHeight + BorderPadding.Top + BorderPadding.Bottom;

                    if (RemainderContentsDesiredSizeProvider != null)
                    {
                        float remainderDesiredHeight = RemainderContentsDesiredSizeProvider.DesiredScreenHeight;
                        switch (InnerRectMode)
                        {
                            case InnerRectMode.Fill:
                                p_desiredScreenHeight = remainderDesiredHeight;
                                break;
                            case InnerRectMode.TopLeft:
                            case InnerRectMode.TopRight:
                            case InnerRectMode.BottomLeft:
                            case InnerRectMode.BottomRight:
                                p_desiredScreenHeight += remainderDesiredHeight;
                                break;
                            case InnerRectMode.Top:
                            case InnerRectMode.Bottom:
                                p_desiredScreenHeight += remainderDesiredHeight;
                                break;
                            case InnerRectMode.Left:
                            case InnerRectMode.Right:
                                p_desiredScreenHeight = Mathx.Max(p_desiredScreenHeight, remainderDesiredHeight);
                                break;
                            case InnerRectMode.Center:
                                p_desiredScreenHeight = Mathx.Max(p_desiredScreenHeight, remainderDesiredHeight);
                                break;
                            case InnerRectMode.LeftStretch:
                            case InnerRectMode.RightStretch:
                                p_desiredScreenHeight = remainderDesiredHeight;
                                break;
                            case InnerRectMode.TopStretch:
                            case InnerRectMode.BottomStretch:
                                p_desiredScreenHeight += remainderDesiredHeight;
                                break;
                            default:
                                throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.",
                                    InnerRectMode));
                        }
                    }

                    _needsRefreshDesiredHeight = false;
                }

                return p_desiredScreenHeight;
            }
        }

        private void OnRemainderContentsDesiredWidthPotentiallyChanged(object sender, EventArgs e)
        {
            InvalidateDesiredWidth();
        }

        private void OnRemainderContentsDesiredHeightPotentiallyChanged(object sender, EventArgs e)
        {
            InvalidateDesiredHeight();
        }

        private void InvalidateDesiredSizes()
        {
            InvalidateDesiredWidth();
            InvalidateDesiredHeight();
        }

        /// <summary>
        /// The flag is set before the event is raised, so a listener that reads DesiredScreenWidth
        /// inside its handler gets a recomputed value rather than the stale cache.
        /// </summary>
        private void InvalidateDesiredWidth()
        {
            _needsRefreshDesiredWidth = true;
            e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        private void InvalidateDesiredHeight()
        {
            _needsRefreshDesiredHeight = true;
            e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        private void RefreshRect()
        {
            // Both the inner and the remainder placement work inside the outer rect minus
            // BorderPadding.
            Rect outerRect = BorderPadding.ShrinkRect(OuterRectProvider.ScreenRect);
            Rect innerRect = GetInnerRect(outerRect);

            if (ClipInnerRect)
                innerRect = innerRect.FindIntersection(outerRect) ?? outerRect;

            _rect.ScreenRect = innerRect;
            // The remainder is derived from the final inner rect, so with clipping on it borders
            // the clipped edges.
            _remainderRect.ScreenRect = GetRemainderRect(innerRect, outerRect);
        }

        /// <summary>
        /// Positions the InnerRectSize rect within the padded outer rect. The stretch modes take
        /// one dimension from the outer rect instead. For example, with an outer rect at 0,0 sized
        /// 200 by 100 and a 32 by 32 inner rect, Right gives x = 200 - 32 = 168 and y = 50 - 16 =
        /// 34.
        /// </summary>
        private Rect GetInnerRect(Rect outerRect)
        {
            switch (InnerRectMode)
            {
                case InnerRectMode.Fill:
                    return outerRect;
                case InnerRectMode.TopLeft:
                    return new Rect(outerRect.TopLeftCorner, InnerRectSize);
                case InnerRectMode.Top:
                    return new Rect(outerRect.Center.X - InnerRectWidth / 2f, outerRect.Top, InnerRectWidth,
                        InnerRectHeight);
                case InnerRectMode.TopRight:
                    return new Rect(outerRect.Right - InnerRectWidth, outerRect.Top, InnerRectWidth, InnerRectHeight);
                case InnerRectMode.Left:
                    return new Rect(outerRect.Left, outerRect.Center.Y - InnerRectHeight / 2f, InnerRectWidth,
                        InnerRectHeight);
                case InnerRectMode.Center:
                    return Rect.CenteredOn(outerRect.Center, InnerRectSize);
                case InnerRectMode.Right:
                    return new Rect(outerRect.Right - InnerRectWidth, outerRect.Center.Y - InnerRectHeight / 2f,
                        InnerRectWidth, InnerRectHeight);
                case InnerRectMode.BottomLeft:
                    return new Rect(outerRect.Left, outerRect.Bottom - InnerRectHeight, InnerRectWidth, InnerRectHeight);
                case InnerRectMode.Bottom:
                    return new Rect(outerRect.Center.X - InnerRectWidth / 2f, outerRect.Bottom - InnerRectHeight,
                        InnerRectWidth, InnerRectHeight);
                case InnerRectMode.BottomRight:
                    return new Rect(outerRect.Right - InnerRectWidth, outerRect.Bottom - InnerRectHeight, InnerRectWidth,
                        InnerRectHeight);
                case InnerRectMode.LeftStretch:
                    return new Rect(outerRect.Left, outerRect.Top, InnerRectWidth, outerRect.Height);
                case InnerRectMode.RightStretch:
                    return new Rect(outerRect.Right - InnerRectWidth, outerRect.Top, InnerRectWidth, outerRect.Height);
                case InnerRectMode.TopStretch:
                    return new Rect(outerRect.Left, outerRect.Top, outerRect.Width, InnerRectHeight);
                case InnerRectMode.BottomStretch:
                    return new Rect(outerRect.Left, outerRect.Bottom - InnerRectHeight, outerRect.Width, InnerRectHeight);
                default:
                    throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
            }
        }

        /// <summary>
        /// The remainder spans from the inner rect's far edge to the opposite outer edge. Corner
        /// modes keep only the diagonal region: for TopLeft with outer edges 0, 0, 200, 100 and a
        /// 32 by 32 inner rect, it is FromEdges(32, 32, 200, 100). Fill and Center use the whole
        /// outer rect, overlapping the inner rect.
        /// </summary>
        private Rect GetRemainderRect(Rect innerRect, Rect outerRect)
        {
            Rect rawRemainderRect;
            switch (InnerRectMode)
            {
                case InnerRectMode.Fill:
                    rawRemainderRect = outerRect;
                    break;
                case InnerRectMode.TopLeft:
                    rawRemainderRect = Rect.FromEdges(innerRect.Right, innerRect.Bottom, outerRect.Right,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.Top:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, innerRect.Bottom, outerRect.Right,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.TopRight:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, innerRect.Bottom, innerRect.Left,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.Left:
                    rawRemainderRect = Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.Center:
                    rawRemainderRect = outerRect;
                    break;
                case InnerRectMode.Right:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.BottomLeft:
                    rawRemainderRect = Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, innerRect.Top);
                    break;
                case InnerRectMode.Bottom:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, outerRect.Top, outerRect.Right, innerRect.Top);
                    break;
                case InnerRectMode.BottomRight:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, innerRect.Top);
                    break;
                case InnerRectMode.LeftStretch:
                    rawRemainderRect = Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.RightStretch:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.TopStretch:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, innerRect.Bottom, outerRect.Right,
                        outerRect.Bottom);
                    break;
                case InnerRectMode.BottomStretch:
                    rawRemainderRect = Rect.FromEdges(outerRect.Left, outerRect.Top, outerRect.Right, innerRect.Top);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
            }

            // RemainderPadding is applied last, on top of the BorderPadding already taken off the
            // outer rect.
            return RemainderPadding.ShrinkRect(rawRemainderRect);
        }
    }
}
