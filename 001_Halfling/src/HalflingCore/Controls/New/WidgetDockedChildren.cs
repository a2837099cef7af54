/*
 * Docks each active child that is not ignored in layout against one edge of the client area, in
 * collection order, and publishes the space left over as this object's IRectProvider rect. Client
 * size changes, child add/remove/reorder and per-child activation, dock-mode, ignore and rect
 * changes all go through SetNeedsLayout, which schedules one deferred OnLayout so that many
 * changes collapse into a single pass. OnLayout places children in client-relative coordinates,
 * stores the remainder, converts it to screen space and records the used size that
 * CalculateDesiredSizes builds on. A move of the client area only shifts the remainder rect.
 */
using Halfling.Geometry;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using System;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Children
{
    /// <summary>
    /// Container for widget children with docking and auto-layout support.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetDockedChildren<TChild> : WidgetChildren<TChild>, IRectProvider where TChild : Widget
    {
        #region Child events

        /// <inheritdoc cref="IRectProvider.ScreenRectChanged"/>
        public event EventHandler<RectEventArgs> RemainderScreenRectChanged
        {
            // These Remainder events and the explicit IRectProvider events further down forward to
            // the same inner provider, so a subscriber sees the same rect through either route.
            add { _remainderRectProvider.ScreenRectChanged += value; }
            remove { _remainderRectProvider.ScreenRectChanged -= value; }
        }

        /// <inheritdoc cref="IRectProvider.ScreenRectLocationChanged"/>
        public event EventHandler<RectEventArgs> RemainderScreenRectLocationChanged
        {
            add { _remainderRectProvider.ScreenRectLocationChanged += value; }
            remove { _remainderRectProvider.ScreenRectLocationChanged -= value; }
        }

        /// <inheritdoc cref="IRectProvider.ScreenRectSizeChanged"/>
        public event EventHandler<RectEventArgs> RemainderScreenRectSizeChanged
        {
            add { _remainderRectProvider.ScreenRectSizeChanged += value; }
            remove { _remainderRectProvider.ScreenRectSizeChanged -= value; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Padding between docked widgets.
        /// </summary>
        [Serialize(Optional = true)]
        public Vector2D WidgetPadding
        {
            get { return p_widgetPadding; }
            set
            {
                // The equality check keeps an unchanged assignment, such as one from
                // CopySettingsFrom, from scheduling a layout pass.
                if (!value.Equals(p_widgetPadding))
                {
                    p_widgetPadding = value;
                    SetNeedsLayout();
                }
            }
        }

        /// <summary>
        /// Remainder padding.
        /// </summary>
        [Serialize(Optional = true)]
        public Borders RemainderPadding
        {
            get { return p_remainderPadding; }
            set
            {
                if (!value.Equals(p_remainderPadding))
                {
                    p_remainderPadding = value;
                    // Remainder padding does not move any child, so no layout pass is run; the
                    // padding is reapplied to the last client-relative remainder that OnLayout
                    // stored.
                    RefreshRemainderRect();
                }
            }
        }

        /// <summary>
        /// The remainder space in the client area after docking.
        /// </summary>
        public Rect RemainderScreenRect => _remainderRectProvider.ScreenRect;

        #endregion

        #region Construction / Destruction

        public WidgetDockedChildren(IRectProvider rectProvider)
            : base(rectProvider)
        {
            // The remainder provider reports Rect.Zero until RefreshRemainderRect first runs.
            _remainderRectProvider = new SimpleRectProvider(Rect.Zero, this);

            // Child rects are computed from a client origin of zero, so only a size change needs a
            // relayout; a location change just moves the remainder's screen position.
            ClientScreenRectSizeChanged += OnClientSizeChanged;
            ClientScreenRectLocationChanged += OnClientLocationChanged;
            ChildAdded += OnChildAdded;
            ChildRemoved += OnChildRemoved;
            
            // Docking uses up space in enumeration order, so reordering children changes every
            // later child's rect.
            ChildOrderChanged += OnChildForcedLayout;
        }

        #endregion

        #region Public methods

        public void CopySettingsFrom<T>(WidgetDockedChildren<T> other)
            where T : Widget
        {
            if (other == null) throw new ArgumentNullException("other");

            // The padding values go through their setters, so a layout or remainder refresh
            // happens only when a value differs.
            base.CopySettingsFrom(other);
            WidgetPadding = other.WidgetPadding;
            RemainderPadding = other.RemainderPadding;
        }

        /// <summary>
        /// Top and bottom docked children are always given the full width of the space still free,
        /// so their own auto width is suppressed.
        /// </summary>
        protected override bool SuppressChildAutoWidth(Widget widget)
        {
            switch (widget.DockMode)
            {
                case DockMode.Top:
                case DockMode.Bottom:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Left and right docked children are always given the full height of the space still free,
        /// so their own auto height is suppressed.
        /// </summary>
        protected override bool SuppressChildAutoHeight(Widget widget)
        {
            switch (widget.DockMode)
            {
                case DockMode.Left:
                case DockMode.Right:
                    return true;
            }

            return false;
        }

        #endregion

        #region Private methods

        private void OnClientSizeChanged(object sender, RectEventArgs e)
        {
            // The null-conditional access passes a null size through when the old or new rect is
            // missing, and IsSignificantChange decides what that means.
            var oldSize = e.OldRect?.Size;
            var newSize = e.NewRect?.Size;

            if (IsSignificantChange(oldSize, newSize))
                SetNeedsLayout();
        }

        private void OnClientLocationChanged(object sender, RectEventArgs e)
        {
            RefreshRemainderRect();
        }

        private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;

            // Every subscription made here is undone in OnChildRemoved; a removed child that kept
            // one of these handlers would go on scheduling layouts on this container.
            child.LocalRectChanged += OnChildLocalRectChanged;

            child.SelfActivated += OnChildForcedLayout;
            child.SelfDeactivated += OnChildForcedLayout;

            child.DockModeChanged += OnChildForcedLayout;

            child.IgnoreInLayoutChanged += OnChildForcedLayout;

            SetNeedsLayout();
        }

        private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;

            child.LocalRectChanged -= OnChildLocalRectChanged;

            child.SelfActivated -= OnChildForcedLayout;
            child.SelfDeactivated -= OnChildForcedLayout;

            child.DockModeChanged -= OnChildForcedLayout;

            child.IgnoreInLayoutChanged -= OnChildForcedLayout;

            SetNeedsLayout();
        }

        private void OnChildLocalRectChanged(object sender, RectEventArgs e)
        {
            // Only a change that IsSignificantChange accepts schedules a relayout; any other rect
            // change leaves the current layout in place.
            if (IsSignificantChange(e.OldRect, e.NewRect))
                SetNeedsLayout();
        }

        // All 'forced' layout everything events can (and will) use this
        private void OnChildForcedLayout(object sender, EventArgs e)
        {
            SetNeedsLayout();
        }

        #endregion

        #region Layout code

        /// <summary>
        /// The flag allows at most one pending callback. It stays true until OnLayout finishes
        /// placing children, so SetNeedsLayout calls raised while children are being placed are
        /// absorbed.
        /// </summary>
        private void SetNeedsLayout()
        {
            if (!_needsLayout)
            {
                _needsLayout = true;
                AddOneTimePreGuiInputOrDrawCallback(OnLayout, suppressIfRemoved: true, order: 200);
            }
        }

        private void OnLayout()
        {
            if (!_needsLayout) return;

            // Layout runs in client-relative space. curRect is the space still free for the next
            // child and shrinks by each child's size plus WidgetPadding. remainderRect shrinks
            // only to each child's far edge, so it excludes the padding after the last child on
            // each side.
            var curRect = new Rect(Vector2D.Zero, ClientScreenRect.Size);
            var remainderRect = curRect;

            foreach (var child in this)
            {
                // Inactive or ignored children take no space and keep whatever rect they already
                // had.
                if (!child.SelfActive || child.IgnoreInLayout)
                    continue;

                Rect childRect;
                Rect tmpCurRect;
                Rect tmpRemainderRect;

                // Each attempt starts again from copies of the saved rects, so a retried child
                // does not use up space twice. The loop repeats while the child reports a
                // different rect from the one assigned, with the docked size re-read from its
                // updated LocalRect. Only the copies from the final attempt are committed.
                do
                {
                    // Repeat until 'childRect' no longer needs to change.
                    tmpCurRect = curRect;
                    tmpRemainderRect = remainderRect;

                    var dockedRect = GetWidgetDockedRect(ref tmpCurRect,
                        ref tmpRemainderRect, child.DockMode, child.LocalRect);
                    // Each edge of the docked rect has the matching LocalAnchorRect edge
                    // subtracted to give the value assigned to child.Rect; for example, a docked
                    // Left of 10 with an anchor Left of 4 gives 6.
                    childRect = Rect.FromEdges(dockedRect.Left - child.LocalAnchorRect.Left,
                        dockedRect.Top - child.LocalAnchorRect.Top, dockedRect.Right - child.LocalAnchorRect.Right,
                        dockedRect.Bottom - child.LocalAnchorRect.Bottom);

                    child.Rect = childRect;
                } while (!child.Rect.Equals(childRect));

                curRect = tmpCurRect;
                remainderRect = tmpRemainderRect;
            }

            _clientRelativeRemainderRect = remainderRect;
            RefreshRemainderRect();

            _needsLayout = false;
            // Used size is client size minus remainder. Two left-docked children of width 100 and
            // 50 with padding X 10 in a 300-wide client occupy 0..100 and 110..160; the remainder
            // starts at 160 and has width 140, so the used width is 160, which counts the padding
            // between the children but not after them.
            _usedWidth = ClientScreenRect.Width - remainderRect.Width;
            _usedHeight = ClientScreenRect.Height - remainderRect.Height;

            // The base methods are called directly because the overrides below drop invalidation
            // while this object is SelfActive; a finished layout pass is what invalidates.
            base.InvalidateDesiredWidth();
            base.InvalidateDesiredHeight();
            base.InvalidateContentsBounds();
        }

        /// <summary>
        /// While active, desired width is invalidated only by OnLayout; when inactive, the request
        /// passes through to the base.
        /// </summary>
        protected override void InvalidateDesiredWidth()
        {
            if (!SelfActive)
                base.InvalidateDesiredWidth();
        }

        protected override void InvalidateDesiredHeight()
        {
            if (!SelfActive)
                base.InvalidateDesiredHeight();
        }

        /// <summary>
        /// Contents bounds are invalidated only by the direct base call at the end of OnLayout.
        /// </summary>
        protected override void InvalidateContentsBounds() { }

        /// <summary>
        /// Desired size is the used size plus clip, border and remainder padding on both sides; a
        /// used width of 160 with 2 of each padding on each side gives 172.
        /// </summary>
        protected override Vector2D CalculateDesiredSizes()
        {
            return new Vector2D(_usedWidth + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left +
                                BorderPadding.Right + RemainderPadding.Left + RemainderPadding.Right,
                _usedHeight + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom +
                RemainderPadding.Top + RemainderPadding.Bottom);
        }

        /// <summary>
        /// Gets a child rect dock from the given curRect.
        /// </summary>
        private Rect GetWidgetDockedRect(ref Rect curRect, ref Rect remainderRect, DockMode dockMode, Rect localRect)
        {
            // Edge docks take the full cross-axis extent of curRect, so a child docked earlier to
            // the top shortens any left or right child docked after it.
            switch (dockMode)
            {
                case DockMode.Left:
                    var leftWidth = localRect.Width;
                    var leftRect = new Rect(curRect.Left, curRect.Top, leftWidth, curRect.Height);
                    curRect.Left += leftWidth + WidgetPadding.X;
                    remainderRect.Left = leftRect.Right;
                    return leftRect;

                case DockMode.Right:
                    var rightWidth = localRect.Width;
                    var rightRect = new Rect(curRect.Right - rightWidth, curRect.Top, rightWidth, curRect.Height);
                    curRect.Right -= rightWidth + WidgetPadding.X;
                    remainderRect.Right = rightRect.Left;
                    return rightRect;

                case DockMode.Top:
                    var topHeight = localRect.Height;
                    var topRect = new Rect(curRect.Left, curRect.Top, curRect.Width, topHeight);
                    curRect.Top += topHeight + WidgetPadding.Y;
                    remainderRect.Top = topRect.Bottom;
                    return topRect;

                case DockMode.Bottom:
                    var bottomHeight = localRect.Height;
                    var bottomRect = new Rect(curRect.Left, curRect.Bottom - bottomHeight, curRect.Width, bottomHeight);
                    curRect.Bottom -= bottomHeight + WidgetPadding.Y;
                    remainderRect.Bottom = bottomRect.Top;
                    return bottomRect;
            }

            // Every active child that is not ignored must use one of the four edge modes; any
            // other value throws during OnLayout.
            throw new NotSupportedException($"Unknown widget {nameof(DockMode)} '{dockMode}'.");
        }

        private void RefreshRemainderRect()
        {
            // The padding is applied in client-relative space first, and the result is then offset
            // by the client's screen location.
            var screenRemainderRect = RemainderPadding.ShrinkRect(_clientRelativeRemainderRect);
            screenRemainderRect.Location += ClientScreenRect.Location;

            _remainderRectProvider.ScreenRect = screenRemainderRect;
        }

        #endregion

        #region IRectProvider implementation

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
        {
            add { _remainderRectProvider.ScreenRectChanged += value; }
            remove { _remainderRectProvider.ScreenRectChanged -= value; }
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
        {
            add { _remainderRectProvider.ScreenRectLocationChanged += value; }
            remove { _remainderRectProvider.ScreenRectLocationChanged -= value; }
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
        {
            add { _remainderRectProvider.ScreenRectSizeChanged += value; }
            remove { _remainderRectProvider.ScreenRectSizeChanged -= value; }
        }

        /// <summary>
        /// Anything that uses this container as its rect provider is given the remainder rect, not
        /// the client rect.
        /// </summary>
        Rect IRectProvider.ScreenRect => _remainderRectProvider.ScreenRect;

        #endregion
    }
}
