/*
 * Lets a widget component hold at most one child and act as that child's parent. The outer rect
 * provider's screen rect is copied into a client rect, which is the rect the child gets as its
 * parent rect. Frame, input-enablement and root changes from the owning widget are passed down to
 * the child through forwarding handlers. Desired size is computed lazily from the child's
 * auto-sized rect, and changes to it are signalled by invalidation events. Mouse enter, stay and
 * leave calls are forwarded to the child, and a leave that arrives during a stay is queued until
 * the stay finishes.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.ToolTips;
using System;
using System.Collections.Generic;

namespace Halfling.Gui.Components.Children
{
    public class WidgetSingleChild<TChild> : WidgetComponent, IWidgetParent, IWidgetStatus, IDesiredSizeProvider, IFrameEvents
        where TChild : class, IChildWidget
    {
        /// <summary>
        /// Copy of the outer screen rect. IWidgetParent.RectProvider exposes it to the child, so
        /// the child is laid out against it rather than against the outer provider directly.
        /// </summary>
        private readonly SimpleRectProvider _clientRect;
        /// <summary>
        /// Outer rect provider. The RectProvider setter rejects null, and the constructor calls
        /// that setter, so this is non-null after construction.
        /// </summary>
        private IRectProvider p_rectProvider;
        private TChild p_child;
        private bool _widgetIsEnabled;
        /// <summary>
        /// Set only while OnScreenRectChanged copies the outer rect into the client rect. Child
        /// rect changes raised during that copy are ignored, because invalidation follows right
        /// after it anyway.
        /// </summary>
        private bool _suppressChildRectChanged;
        /// <summary>
        /// Backing delegates for the explicitly implemented events. The frame-event pairs decide
        /// whether this component is subscribed to the owning widget's matching descendant event.
        /// </summary>
        private EventHandler<EventArgs> e_inputEnabled;
        private EventHandler<EventArgs> e_inputDisabled;
        private EventHandler<EventArgs> e_beforeDraw;
        private EventHandler<EventArgs> e_beforeDrawDescendents;
        private EventHandler<EventArgs> e_afterDraw;
        private EventHandler<EventArgs> e_afterDrawDescendents;
        private EventHandler<EventArgs> e_beforeInput;
        private EventHandler<EventArgs> e_beforeInputDescendents;
        private EventHandler<EventArgs> e_afterInput;
        private EventHandler<EventArgs> e_afterInputDescendents;
        /// <summary>
        /// Dirty flags for the cached desired size. An invalidate call raises its event only on the
        /// clean-to-dirty transition, so repeated invalidations between reads notify listeners
        /// once.
        /// </summary>
        private bool _needsRefreshDesiredWidth;
        private bool _needsRefreshDesiredHeight;
        /// <summary>
        /// Cached result of CalculateDesiredSizes. X is the desired width and Y is the desired
        /// height; both are always computed together.
        /// </summary>
        private Vector2D _desiredSize;
        /// <summary>
        /// True only while the child is handling OnMouseInParent inside OnMouseStayed. OnMouseLeft
        /// checks it to defer a leave instead of processing it mid-call.
        /// </summary>
        private bool _isProcessingMouseStayed;
        /// <summary>
        /// Records a leave that arrived during OnMouseStayed. It is processed once the child call
        /// returns.
        /// </summary>
        private bool _hasQueuedMouseLeft;
        /// <summary>
        /// Whether the last stay found the mouse inside the client rect. A leave has an effect only
        /// when this is true, so duplicate leaves are ignored.
        /// </summary>
        private bool _isMouseOver;
        private EventHandler<EventArgs> e_desiredScreenWidthPotentiallyChanged;
        private EventHandler<EventArgs> e_desiredScreenHeightPotentiallyChanged;

        /// <summary>
        /// Raised after a new child is fully hooked up: its root, parent, render node and event
        /// subscriptions are all in place.
        /// </summary>
        public event EventHandler<ChildEventArgs<TChild>> ChildSet;
        /// <summary>
        /// Raised after the old child has been detached and unhooked. The previous child is passed
        /// as the argument.
        /// </summary>
        public event EventHandler<ChildEventArgs<TChild>> ChildUnset;

        event EventHandler<EventArgs> IWidgetStatus.InputEnabled
        {
            add { e_inputEnabled += value; }
            remove { e_inputEnabled -= value; }
        }

        event EventHandler<EventArgs> IWidgetStatus.InputDisabled
        {
            add { e_inputDisabled += value; }
            remove { e_inputDisabled -= value; }
        }

        /// <summary>
        /// All four frame-event pairs follow the same pattern. Listeners of the plain event and the
        /// Descendents event share one subscription to the owning widget's Descendents event. That
        /// subscription is added when the first listener of either event arrives and removed when
        /// the last listener leaves. While no widget is attached, only the delegate changes, and
        /// OnComponentAttached subscribes later.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDraw
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                // Checked before the delegate is combined: both fields null means this is the
                // first listener of the pair, so the forwarding handler must be attached now.
                if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;

                e_beforeDraw += value;
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");

                e_beforeDraw -= value;
                // Checked after removal: the widget subscription is dropped only once neither
                // event of the pair has listeners left.
                if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;

                e_beforeDrawDescendents += value;
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");

                e_beforeDrawDescendents -= value;
                if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.AfterFrameDraw
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;

                e_afterDraw += value;
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");

                e_afterDraw -= value;
                if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;

                e_afterDrawDescendents += value;
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");

                e_afterDrawDescendents -= value;
                if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInput
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;

                e_beforeInput += value;
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");

                e_beforeInput -= value;
                if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;

                e_beforeInputDescendents += value;
            }
            remove
            {
                e_beforeInputDescendents -= value;
                if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.AfterFrameInput
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_afterInput == null && e_afterInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;

                e_afterInput += value;
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");

                e_afterInput -= value;
                if (e_afterInput == null && e_afterInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
            }
        }

        event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");

                if (e_afterInput == null && e_afterInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;

                e_afterInputDescendents += value;
            }
            remove
            {
                e_afterInputDescendents -= value;
                if (e_afterInput == null && e_afterInputDescendents == null && Widget != null)
                    ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
            }
        }

        /// <summary>
        /// Replacing the provider moves the ScreenRectChanged subscription to the new one. A change
        /// notification is synthesized only when the rect actually differs. On the first assignment
        /// oldRect is null, so the comparison is true and the client rect is always initialised.
        /// Assigning the same instance again does nothing.
        /// </summary>
        public IRectProvider RectProvider
        {
            get { return p_rectProvider; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (!ReferenceEquals(value, p_rectProvider))
                {
                    Rect? oldRect = null;

                    // Unregister from old rectangle provider
                    if (p_rectProvider != null)
                    {
                        p_rectProvider.ScreenRectChanged -= OnScreenRectChanged;
                        oldRect = p_rectProvider.ScreenRect;
                    }

                    // Update rectangle provider
                    p_rectProvider = value;

                    // Register with new rectangle provider
                    p_rectProvider.ScreenRectChanged += OnScreenRectChanged;
                    var newRect = p_rectProvider.ScreenRect;

                    if (oldRect != newRect)
                    {
                        // Raised manually because swapping providers does not make either provider
                        // fire ScreenRectChanged, but the client rect and desired size must follow
                        // the new provider.
                        OnScreenRectChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
                    }
                }
            }
        }

        /// <summary>
        /// Assigning the same instance is a no-op. Assigning null detaches the current child and
        /// leaves the slot empty. Otherwise the old child is torn down in full before the new one
        /// is wired up, so render nodes and event handlers never point at both children at once.
        /// </summary>
        public TChild Child
        {
            get { return p_child; }
            set
            {
                if (!ReferenceEquals(value, p_child))
                {
                    // Remove old child
                    if (p_child != null)
                    {
                        _renderNode.Remove(Child.GetRenderNode());
                        p_child.UnsetParent();
                        // Clearing the root before unhooking the rect and rendering events leaves
                        // the detached child with no root of this component's widget.
                        p_child.SetRootRecursive(null);
                        p_child.RectProvider.ScreenRectChanged -= OnChildRectChanged;
                        p_child.RenderingEnabled -= OnChildRenderingEnabledOrDisabled;
                        p_child.RenderingDisabled -= OnChildRenderingEnabledOrDisabled;
                        ChildUnset?.Invoke(this, new ChildEventArgs<TChild>(p_child));
                    }

                    // Update fields
                    p_child = value;
                    InvalidateDesiredWidth();
                    InvalidateDesiredHeight();

                    // Set new child
                    if (p_child != null)
                    {
                        // The root is set from the owning widget when attached. Without a widget
                        // it is null here, and OnComponentAttached fills it in later.
                        p_child.SetRootRecursive(Widget?.Root);
                        p_child.SetParent(this);
                        _renderNode.Add(Child.GetRenderNode());
                        InvalidateDesiredWidth();
                        InvalidateDesiredHeight();
                        // Subscribed so that the child moving, resizing or toggling rendering
                        // marks the desired size dirty.
                        p_child.RectProvider.ScreenRectChanged += OnChildRectChanged;
                        p_child.RenderingEnabled += OnChildRenderingEnabledOrDisabled;
                        p_child.RenderingDisabled += OnChildRenderingEnabledOrDisabled;
                        ChildSet?.Invoke(this, new ChildEventArgs<TChild>(p_child));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the owning widget's input state. It stays false while no widget is attached.
        /// </summary>
        bool IWidgetStatus.IsInputEnabled { get { return _widgetIsEnabled; } }
        IRectProvider IWidgetParent.RectProvider { get { return _clientRect; } }
        IWidgetStatus IWidgetParent.WidgetStatus { get { return this; } }
        IFrameEvents IWidgetParent.FrameEvents { get { return this; } }
        /// <summary>
        /// Null when no widget is attached, or when the widget itself returns null.
        /// </summary>
        IToolTipDisplay IWidgetParent.ToolTipDisplay { get { return Widget?.GetToolTipDisplay(); } }

        public WidgetSingleChild(IRectProvider rectProvider)
        {
            if (rectProvider == null) throw new ArgumentNullException("rectProvider");

            // Created before RectProvider is assigned, because the setter's change handler writes
            // the outer rect into this client rect.
            _clientRect = new SimpleRectProvider(Rect.Zero, this);
            RectProvider = rectProvider; // triggers OnScreenRectChanged
            OnScreenRectChanged(null, null);
        }

        /// <summary>
        /// Same as the one-argument constructor, then assigns the child. The child is therefore
        /// wired to an already initialised client rect.
        /// </summary>
        public WidgetSingleChild(IRectProvider rectProvider, TChild child)
            : this(rectProvider)
        {
            Child = child;
        }

        /// <summary>
        /// This parent never suppresses a child's automatic width or height.
        /// </summary>
        bool IWidgetParent.SuppressChildAutoWidth(Widget widget)
        {
            return false;
        }

        bool IWidgetParent.SuppressChildAutoHeight(Widget widget)
        {
            return false;
        }

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
        {
            add { e_desiredScreenWidthPotentiallyChanged += value; }
            remove { e_desiredScreenWidthPotentiallyChanged -= value; }
        }

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
        {
            add { e_desiredScreenHeightPotentiallyChanged += value; }
            remove { e_desiredScreenHeightPotentiallyChanged -= value; }
        }

        /// <summary>
        /// Reading either dimension first brings the cache up to date. Both dimensions come from
        /// one calculation, so reading width also clears the height flag.
        /// </summary>
        float IDesiredSizeProvider.DesiredScreenWidth
        {
            get
            {
                RefreshDesiredWidth();
                return _desiredSize.X;
            }
        }

        float IDesiredSizeProvider.DesiredScreenHeight
        {
            get
            {
                RefreshDesiredHeight();
                return _desiredSize.Y;
            }
        }

        /// <summary>
        /// Yields the child only when it is a Widget. Other IChildWidget implementations and a null
        /// child produce an empty sequence.
        /// </summary>
        protected internal override IEnumerable<Widget> GetChainedWidgets()
        {
            var w = Child as Widget;
            if (w != null) yield return w;
        }

        /// <summary>
        /// Marks both dimensions dirty. Each raises its changed event only if it was clean before.
        /// </summary>
        protected void InvalidateDesiredSizes()
        {
            InvalidateDesiredWidth();
            InvalidateDesiredHeight();
        }

        protected virtual void InvalidateDesiredWidth()
        {
            if (!_needsRefreshDesiredWidth)
            {
                _needsRefreshDesiredWidth = true;
                e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void InvalidateDesiredHeight()
        {
            if (!_needsRefreshDesiredHeight)
            {
                _needsRefreshDesiredHeight = true;
                e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Recomputes the full size and clears both flags. A later InvalidateDesiredHeight will
        /// therefore raise its event again, even if only the width was read.
        /// </summary>
        private void RefreshDesiredWidth()
        {
            if (_needsRefreshDesiredWidth)
            {
                _desiredSize = CalculateDesiredSizes();
                _needsRefreshDesiredWidth = false;
                _needsRefreshDesiredHeight = false;
            }
        }

        private void RefreshDesiredHeight()
        {
            if (_needsRefreshDesiredHeight)
            {
                _desiredSize = CalculateDesiredSizes();
                _needsRefreshDesiredHeight = false;
                _needsRefreshDesiredWidth = false;
            }
        }

        /// <summary>
        /// Desired size is the extent from the client rect's top-left to the bottom-right of the
        /// child's desired rect. It includes any offset the child has inside the client rect. For
        /// example, a client top-left of (10, 20) and a desired bottom-right of (170, 70) give
        /// (160, 50). With no child it is zero.
        /// </summary>
        protected virtual Vector2D CalculateDesiredSizes()
        {
            if (Child != null)
            {
                var desiredRect = GetChildDesiredRect();
                return desiredRect.BottomRight - _clientRect.ScreenRect.TopLeft;
            }
            else
            {
                return Vector2D.Zero;
            }
        }

        /// <summary>
        /// Starts from the child's current screen rect. On each axis where the child's auto-size
        /// mode is not None, it resizes that axis to the desired size while keeping the anchor
        /// point fixed. For example, X = 100, Width = 200 and anchor 0.5 put the anchor point at
        /// 200. A desired width of 80 then gives X = 160 and Width = 80. An anchor of 0 keeps the
        /// left edge, and 1 keeps the right edge. Non-Widget children are returned unchanged.
        /// </summary>
        protected Rect GetChildDesiredRect()
        {
            var clientRect = Child.RectProvider.ScreenRect;
            Widget childWidget = Child as Widget;
            if (childWidget != null)
            {
                if (childWidget.AutoSize.AutoWidthMode != AutoWidthMode.None)
                {
                    var desiredWidth = childWidget.AutoSize.DesiredScreenWidth;
                    var factor = childWidget.AutoSize.Anchor.X;
                    // p0 is the absolute position of the anchor point inside the current rect,
                    // computed before the rect is modified.
                    var p0 = clientRect.X + (clientRect.Width * factor);
                    clientRect.X = p0 - (desiredWidth * factor);
                    clientRect.Width = desiredWidth;
                }

                if (childWidget.AutoSize.AutoHeightMode != AutoHeightMode.None)
                {
                    var desiredHeight = childWidget.AutoSize.DesiredScreenHeight;
                    var factor = childWidget.AutoSize.Anchor.Y;
                    var p0 = clientRect.Y + (clientRect.Height * factor);
                    clientRect.Y = p0 - (desiredHeight * factor);
                    clientRect.Height = desiredHeight;
                }
            }

            return clientRect;
        }

        /// <summary>
        /// There is no separate entry state: entering runs the same containment test and child
        /// notification as staying.
        /// </summary>
        protected internal override bool OnMouseEntered()
        {
            // Equivalent to MouseStayed if already in
            return OnMouseStayed();
        }

        /// <summary>
        /// Hit-tests the root's UI mouse location against the client rect. Inside, the child is
        /// notified and its suppression result is returned. Outside, the call is treated as a leave
        /// and never suppresses.
        /// </summary>
        protected internal override bool OnMouseStayed()
        {
            bool contains = _clientRect.ScreenRect.Contains(Root.UIMouseLocation);
            if (contains)
            {
                _isMouseOver = true;
                // The flag brackets only the child call, so any OnMouseLeft raised from inside it
                // is queued rather than processed while the child is still handling the stay.
                _isProcessingMouseStayed = true;
                bool suppress = Child?.OnMouseInParent(false) ?? false; // if no child is present, the parent can't be suppressed.
                _isProcessingMouseStayed = false;

                // Handled queued left events
                if (_hasQueuedMouseLeft)
                {
                    // Processes the deferred leave after the stay has finished. This clears
                    // _isMouseOver and notifies the child that the mouse left.
                    ProcessMouseLeft();
                    _hasQueuedMouseLeft = false;
                }

                return suppress;
            }
            else
            {
                // Not inside? Left!
                OnMouseLeft();
                return false;
            }
        }

        /// <summary>
        /// Ignored unless the mouse was last seen inside. During a stay the leave is queued;
        /// otherwise it is handled immediately.
        /// </summary>
        protected internal override void OnMouseLeft()
        {
            if (_isMouseOver)
            {
                // Untrustworthy event? Queue until after MouseStayed run
                if (_isProcessingMouseStayed)
                {
                    _hasQueuedMouseLeft = true;
                }
                else
                {
                    ProcessMouseLeft();
                }
            }
        }

        /// <summary>
        /// Forwarded to the child only; this component keeps no scale-dependent state of its own.
        /// </summary>
        protected internal override void OnUIScaleChanged(float newScale)
        {
            Child?.OnUIScaleChanged(newScale);
        }

        /// <summary>
        /// Resets the over state before notifying the child. A second leave is then a no-op even if
        /// the child triggers one.
        /// </summary>
        private void ProcessMouseLeft()
        {
            _isMouseOver = false;
            Child?.OnMouseLeftParent();
        }

        /// <summary>
        /// Frame listeners added before attachment only stored their delegates. Here the widget
        /// subscriptions are created for each pair that already has listeners. Input state is then
        /// read from the widget, and InputEnabled is raised for listeners if the widget is already
        /// enabled. The child's root is updated now and tracked afterwards through RootChanged.
        /// </summary>
        protected override void OnComponentAttached(Widget widget)
        {
            // Hook up frame events
            if (e_beforeDraw != null || e_beforeDrawDescendents != null)
                ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
            if (e_afterDraw != null || e_afterDrawDescendents != null)
                ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
            if (e_beforeInput != null || e_beforeInputDescendents != null)
                ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
            if (e_afterInput != null || e_afterInputDescendents != null)
                ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;

            // Hook up enablement events
            Widget.InputEnabled += OnWidgetInputEnabled;
            Widget.InputDisabled += OnWidgetInputDisabled;

            // Get current enabled status
            _widgetIsEnabled = Widget.IsInputEnabled;

            // Trigger enabled
            if (_widgetIsEnabled)
            {
                e_inputEnabled?.Invoke(this, EventArgs.Empty);
            }

            // Set child root widget
            Child?.SetRootRecursive(widget.Root);
            widget.RootChanged += OnRootChanged;

        }

        /// <summary>
        /// Reverses OnComponentAttached using the same listener checks, so exactly the
        /// subscriptions made there or by the accessors are removed. Listeners see InputDisabled if
        /// input was enabled, and the child loses its root.
        /// </summary>
        protected override void OnComponentDetached(Widget widget)
        {
            // Unhook frame events
            if (e_beforeDraw != null || e_beforeDrawDescendents != null)
                ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
            if (e_afterDraw != null || e_afterDrawDescendents != null)
                ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
            if (e_beforeInput != null || e_beforeInputDescendents != null)
                ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
            if (e_afterInput != null || e_afterInputDescendents != null)
                ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;

            // Unhook enablement events
            Widget.InputEnabled -= OnWidgetInputEnabled;
            Widget.InputDisabled -= OnWidgetInputDisabled;

            // Trigger disabled
            if (_widgetIsEnabled)
            {
                _widgetIsEnabled = false;
                e_inputDisabled?.Invoke(this, EventArgs.Empty);
            }

            // Unset child root widget
            widget.RootChanged -= OnRootChanged;
            Child?.SetRootRecursive(null);
        }

        /// <summary>
        /// Keeps the child's root in step with the owning widget's root while attached.
        /// </summary>
        private void OnRootChanged(object sender, EventArgs e)
        {
            Child?.SetRootRecursive(Widget.Root);
        }

        /// <summary>
        /// The client rect always equals the outer screen rect. Each outer change copies it and
        /// then marks the desired size dirty, because the size is measured from the client
        /// top-left.
        /// </summary>
        private void OnScreenRectChanged(object sender, RectEventArgs e)
        {
            _suppressChildRectChanged = true;
            _clientRect.ScreenRect = RectProvider.ScreenRect;
            _suppressChildRectChanged = false;

            InvalidateDesiredWidth();
            InvalidateDesiredHeight();
        }

        /// <summary>
        /// Any change to the child's rect can move its desired bottom-right, except one raised
        /// while the client rect is being copied.
        /// </summary>
        private void OnChildRectChanged(object sender, RectEventArgs e)
        {
            if (!_suppressChildRectChanged)
            {
                InvalidateDesiredWidth();
                InvalidateDesiredHeight();
            }
        }

        /// <summary>
        /// A child's rendering being switched on or off can change the desired size, so both
        /// dimensions are invalidated.
        /// </summary>
        private void OnChildRenderingEnabledOrDisabled(object sender, EventArgs e)
        {
            InvalidateDesiredWidth();
            InvalidateDesiredHeight();
        }

        /// <summary>
        /// Raises InputEnabled only on a transition, so repeated widget notifications produce one
        /// event.
        /// </summary>
        private void OnWidgetInputEnabled(object sender, EventArgs e)
        {
            if (!_widgetIsEnabled)
            {
                _widgetIsEnabled = true;
                e_inputEnabled?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnWidgetInputDisabled(object sender, EventArgs e)
        {
            if (_widgetIsEnabled)
            {
                _widgetIsEnabled = false;
                e_inputDisabled?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each forwarder raises the plain event before the Descendents event, with this component
        /// as the sender.
        /// </summary>
        private void OnWidgetBeforeFrameDraw(object sender, EventArgs e)
        {
            e_beforeDraw?.Invoke(this, EventArgs.Empty);
            e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);
        }

        private void OnWidgetAfterFrameDraw(object sender, EventArgs e)
        {
            e_afterDraw?.Invoke(this, EventArgs.Empty);
            e_afterDrawDescendents?.Invoke(this, EventArgs.Empty);
        }

        private void OnWidgetBeforeFrameInput(object sender, EventArgs e)
        {
            e_beforeInput?.Invoke(this, EventArgs.Empty);
            e_beforeInputDescendents?.Invoke(this, EventArgs.Empty);
        }

        private void OnWidgetAfterFrameInput(object sender, EventArgs e)
        {
            e_afterInput?.Invoke(this, EventArgs.Empty);
            e_afterInputDescendents?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Carries the child that was set or unset. For ChildUnset this is the previous child, which is
    /// already detached.
    /// </summary>
    public class ChildEventArgs<TChild> : EventArgs
        where TChild : IChildWidget
    {
        public TChild Child { get; private set; }

        public ChildEventArgs(TChild child)
        {
            Child = child;
        }
    }
}
