/*
 * Places each child against an edge of the client area according to its dock mode, and publishes
 * the space left over as a rect of its own. Client size changes and changes to children (added,
 * removed, reordered, moved, shown or hidden, or given a new dock mode) all call SetNeedsLayout,
 * which schedules one OnLayout pass. OnLayout sets each child's rect through GetWidgetDockedRect
 * and stores the remainder relative to the client area. Only after that does it invalidate desired
 * size and contents bounds. The remainder is held by an inner rect provider, which both the
 * Remainder members and the explicit IRectProvider members expose, so other widgets can be laid
 * out inside it.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.Children
{
    /// <summary>
    /// Acts as an IRectProvider whose rect is the remainder rather than the client area, so a
    /// widget given this object as its rect provider follows the space the docked children leave.
    /// </summary>
    public class WidgetDockedChildren<TChild> : WidgetChildren<TChild>, IRectProvider 
        where TChild : Widget
    {
        /// <summary>
        /// Forwards the handler to the inner remainder provider. The explicit IRectProvider events
        /// at the end of the class use the same provider, so both routes reach one set of handlers.
        /// </summary>
        public event EventHandler<RectEventArgs> RemainderScreenRectChanged
        {
            add { _remainderRectProvider.ScreenRectChanged += value; }
            remove { _remainderRectProvider.ScreenRectChanged -= value; }
        }
        public event EventHandler<RectEventArgs> RemainderScreenRectLocationChanged
        {
            add { _remainderRectProvider.ScreenRectLocationChanged += value; }
            remove { _remainderRectProvider.ScreenRectLocationChanged -= value; }
        }
        public event EventHandler<RectEventArgs> RemainderScreenRectSizeChanged
        {
            add { _remainderRectProvider.ScreenRectSizeChanged += value; }
            remove { _remainderRectProvider.ScreenRectSizeChanged -= value; }
        }
        /// <summary>
        /// Gap left after a docked child before the next one is placed: X after Left and Right
        /// children, Y after Top and Bottom ones. It shifts later children but not the remainder
        /// edge, which sits flush against the last child.
        /// </summary>
        public Vector2D WidgetPadding
        {
            get { return p_widgetPadding; }
            set
            {
                if (value != p_widgetPadding)
                {
                    p_widgetPadding = value;
                    SetNeedsLayout();
                }
            }
        }
        /// <summary>
        /// Inset applied to the remainder after layout. The remainder is refreshed at once so
        /// listeners get the new rect without waiting for a pass, and layout is still requested
        /// because CalculateDesiredSizes adds this padding to the desired size.
        /// </summary>
        public Borders RemainderPadding
        {
            get { return p_remainderPadding; }
            set
            {
                if (value != p_remainderPadding)
                {
                    p_remainderPadding = value;
                    RefreshRemainderRect();
                    SetNeedsLayout();
                }
            }
        }
        public Rect RemainderScreenRect => _remainderRectProvider.ScreenRect;

        /// <summary>
        /// True from the moment OnLayout is scheduled until that pass runs, so SetNeedsLayout
        /// schedules it only once per pending pass.
        /// </summary>
        private bool _needsLayout;
        /// <summary>
        /// Remainder from the last layout, relative to the client area's screen location. When the
        /// client moves, RefreshRemainderRect only has to add the new location back in, with no new
        /// layout.
        /// </summary>
        private Rect _clientRelativeRemainderRect;
        private readonly SimpleRectProvider _remainderRectProvider;
        /// <summary>
        /// Space the docked children took in the last layout (client size minus remainder size).
        /// CalculateDesiredSizes reads these values.
        /// </summary>
        private float _usedWidth;
        private float _usedHeight;
        private Vector2D p_widgetPadding;
        private Borders p_remainderPadding;

        public WidgetDockedChildren(IRectProvider rectProvider) : base(rectProvider)
        {
            // The remainder is an empty rect until the first layout pass runs.
            _remainderRectProvider = new SimpleRectProvider(Rect.Zero, this);

            // A client size change needs a full layout, while a location change only shifts the
            // remainder.
            ClientScreenRectSizeChanged += OnClientSizeChanged;
            ClientScreenRectLocationChanged += OnClientLocationChanged;
            ChildAdded += OnChildAdded;
            ChildRemoved += OnChildRemoved;
            ChildOrderChanged += OnChildOrderChanged;
        }

        /// <summary>
        /// Copies through the property setters, so a layout is requested only for values that
        /// differ from the current ones. A null argument throws before anything is copied.
        /// </summary>
        public void CopySettingsFrom(WidgetDockedChildren<TChild> other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            base.CopySettingsFrom(other);

            WidgetPadding = other.WidgetPadding;
            RemainderPadding = other.RemainderPadding;
        }

        /// <summary>
        /// Top and Bottom children are stretched across the full width, and so is a Fill child when
        /// fills run top to bottom, so their own auto width would be overwritten.
        /// SuppressChildAutoHeight mirrors this for Left, Right and left-to-right Fill children.
        /// </summary>
        protected override bool SuppressChildAutoWidth(Widget widget)
        {
            var dockMode = widget.DockMode;
            return dockMode == DockMode.Top || dockMode == DockMode.Bottom || (dockMode == DockMode.Fill && !FillsLeftToRight);
        }
        protected override bool SuppressChildAutoHeight(Widget widget)
        {
            var dockMode = widget.DockMode;
            return dockMode == DockMode.Left || dockMode == DockMode.Right || (dockMode == DockMode.Fill && FillsLeftToRight);
        }

        // Fill children share the room the docked ones leave, one after another each with its own size across the flow:
        // left to right when this widget takes its width (not its height) from its contents, else top to bottom.
        private bool FillsLeftToRight => Widget != null && Widget.AutoSize.AutoWidthMode != AutoSizeMode.None && Widget.AutoSize.AutoHeightMode == AutoSizeMode.None;

        private void OnClientSizeChanged(object sender, RectEventArgs e)
        {
            SetNeedsLayout();
        }
        private void OnClientLocationChanged(object sender, RectEventArgs e)
        {
            RefreshRemainderRect();
        }
        /// <summary>
        /// Each subscription made here has a matching removal in OnChildRemoved, so a removed child
        /// stops triggering layouts.
        /// </summary>
        private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;
            child.ScreenRectChanged += OnChildScreenRectChanged;
            child.RenderingEnabled += OnChildRenderingEnabledOrDisabled;
            child.RenderingDisabled += OnChildRenderingEnabledOrDisabled;
            child.DockModeChanged += OnChildDockModeChanged;
            SetNeedsLayout();
        }
        private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;
            child.ScreenRectChanged -= OnChildScreenRectChanged;
            child.RenderingEnabled -= OnChildRenderingEnabledOrDisabled;
            child.RenderingDisabled -= OnChildRenderingEnabledOrDisabled;
            child.DockModeChanged -= OnChildDockModeChanged;
            SetNeedsLayout();
        }
        private void OnChildScreenRectChanged(object sender, RectEventArgs e)
        {
            SetNeedsLayout();
        }
        private void OnChildRenderingEnabledOrDisabled(object sender, EventArgs e)
        {
            SetNeedsLayout();
        }
        private void OnChildDockModeChanged(object sender, EventArgs e)
        {
            SetNeedsLayout();
        }
        private void OnChildOrderChanged(object sender, EventArgs e)
        {
            SetNeedsLayout();
        }
        /// <summary>
        /// Marks layout as needed and schedules OnLayout. Any further request before the pass runs
        /// finds the flag already set, so many changes cost one layout.
        /// </summary>
        private void SetNeedsLayout()
        {
            if (!_needsLayout)
            {
                _needsLayout = true;
                AddOneTimePreGuiInputOrDrawCallback(OnLayout, true, 200);
            }
        }
        /// <summary>
        /// Takes space from the client rect one child at a time. curRect is the space left for the
        /// next child, including the WidgetPadding gaps. remainderRect tracks the same edges
        /// without the gaps and becomes the published remainder.
        /// </summary>
        private void OnLayout()
        {
            if (!_needsLayout)
            {
                return;
            }

            Rect curRect = OffsetClientScreenRect;
            Rect remainderRect = curRect;

            // Fill children last, in the room the others leave
            foreach (var child in this.OrderBy(c => c.DockMode == DockMode.Fill))
            {
                // A child with rendering disabled takes no space and keeps its current rect.
                if (!child.IsRenderingEnabled)
                {
                    continue;
                }

                Rect adjustedWidgetRect;
                Rect rect;
                Rect rect2;
                // The child may not keep the rect it is given. Each retry starts from fresh copies
                // and rereads the child's current ScreenRect, so the child's own width or height
                // feeds the next rect, until it accepts a rect unchanged.
                do
                {
                    rect = curRect;
                    rect2 = remainderRect;
                    adjustedWidgetRect = GetWidgetDockedRect(ref rect, ref rect2, child.DockMode, child.ScreenRect);
                    // A widget's size never goes below zero: ask for no less, or the loop would never settle.
                    adjustedWidgetRect.Width = Math.Max(0f, adjustedWidgetRect.Width);
                    adjustedWidgetRect.Height = Math.Max(0f, adjustedWidgetRect.Height);

                    child.ScreenRect = adjustedWidgetRect;
                } while (child.ScreenRect != adjustedWidgetRect);

                // Only the rects from the accepted attempt carry over to the next child.
                curRect = rect;
                remainderRect = rect2;
            }

            // Stored relative to the client rect. RefreshRemainderRect turns it back into screen
            // coordinates and applies RemainderPadding.
            _clientRelativeRemainderRect = remainderRect;
            _clientRelativeRemainderRect.Location -= ClientScreenRect.Location;

            RefreshRemainderRect();
            _needsLayout = false;

            // Example: a client 200 wide whose remainder ends up 150 wide gives a used width of
            // 50.
            _usedWidth = ClientScreenRect.Width - remainderRect.Width;
            _usedHeight = ClientScreenRect.Height - remainderRect.Height;

            // The order these are called in matters; it's possible the InvalidateDesiredWidth makes a
            // child widget's AutoSize no longer associated with us because its screen rect was changed from its
            // default DesiredScreenRect.
            base.InvalidateDesiredWidth();
            base.InvalidateDesiredHeight();
            base.InvalidateContentsBounds();
        }

        /// <summary>
        /// Left empty so that invalidations arriving through the virtual methods are dropped.
        /// Desired sizes and contents bounds are invalidated only from OnLayout, through the base
        /// methods, once the children have their final rects.
        /// </summary>
        protected override void InvalidateDesiredWidth()
        {
        }
        protected override void InvalidateDesiredHeight()
        {
        }
        protected override void InvalidateContentsBounds()
        {
        }
        /// <summary>
        /// The desired size is the space the docked children used plus every padding around it.
        /// Example: a used width of 80, clip padding 0, border padding 2 on each side and
        /// RemainderPadding 10 on each side give 80 + 4 + 20 = 104.
        /// </summary>
        protected override Vector2D CalculateDesiredSizes()
        {
            return new Vector2D(_usedWidth + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right + RemainderPadding.Left + RemainderPadding.Right,
                                _usedHeight + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom + RemainderPadding.Top + RemainderPadding.Bottom);
        }

        /// <summary>
        /// Cuts one child's rect off an edge of curRect, using the child's current width (Left,
        /// Right) or height (Top, Bottom) and stretching it across the other axis, then moves the
        /// edges of both rects past it. Example: curRect starting at x 0, a width of 50,
        /// WidgetPadding.X 5 and DockMode.Left give a child rect from 0 to 50, curRect.Left 55 and
        /// remainderRect.Left 50.
        /// </summary>
        private Rect GetWidgetDockedRect(ref Rect curRect, ref Rect remainderRect, DockMode dockMode, Rect screenRect)
        {
            switch (dockMode)
            {
                case DockMode.Left:
                    {
                        var width = screenRect.Width;
                        var widgetRect = new Rect(curRect.Left, curRect.Top,
                                                  width, curRect.Height);
                        curRect.Left += width + WidgetPadding.X;
                        remainderRect.Left = widgetRect.Right;
                        return widgetRect;
                    }
                case DockMode.Right:
                    {
                        var width = screenRect.Width;
                        var widgetRect = new Rect(curRect.Right - width, curRect.Top,
                                                  width, curRect.Height);
                        curRect.Right -= width + WidgetPadding.X;
                        remainderRect.Right = widgetRect.Left;
                        return widgetRect;
                    }
                case DockMode.Top:
                    {
                        var height = screenRect.Height;
                        var widgetRect = new Rect(curRect.Left, curRect.Top,
                                                  curRect.Width, height);
                        curRect.Top += height + WidgetPadding.Y;
                        remainderRect.Top = widgetRect.Bottom;
                        return widgetRect;
                    }
                case DockMode.Bottom:
                    {
                        var height = screenRect.Height;
                        var widgetRect = new Rect(curRect.Left, curRect.Bottom - height,
                                                  curRect.Width, height);
                        curRect.Bottom -= height + WidgetPadding.Y;
                        remainderRect.Bottom = widgetRect.Top;
                        return widgetRect;
                    }
                case DockMode.Fill:
                    // Fill reuses Left or Top placement, so Fill children line up one after
                    // another in the flow direction instead of sharing one area.
                    return GetWidgetDockedRect(ref curRect, ref remainderRect, FillsLeftToRight ? DockMode.Left : DockMode.Top, screenRect);
                default:
                    // Any other dock mode throws out of the layout pass.
                    throw new NotSupportedException($"Unknown widget DockMode '{dockMode}'.");
            }
        }


        /// <summary>
        /// Shrinks the stored client-relative remainder by RemainderPadding and moves it to the
        /// client's current screen location before publishing it.
        /// </summary>
        private void RefreshRemainderRect()
        {
            var rect = RemainderPadding.ShrinkRect(_clientRelativeRemainderRect);
            rect.Location += ClientScreenRect.Location;
            _remainderRectProvider.ScreenRect = rect;
        }

        #region Explicit Interface Implementations

        /// <summary>
        /// Seen as an IRectProvider, this object is its remainder. These members forward to the
        /// same inner provider as the public Remainder members.
        /// </summary>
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
        Rect IRectProvider.ScreenRect => _remainderRectProvider.ScreenRect;

        #endregion
    }
}
