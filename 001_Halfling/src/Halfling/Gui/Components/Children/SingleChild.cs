/*
 * Hosts at most one child widget inside a widget component and acts as that child's parent,
 * relaying geometry, status, frame and mouse events between the owning widget and the child. The
 * outer rect provider's screen rect is copied into a private client rect, and that client rect is
 * what the child sees as its parent rect. Changes to that rect, to the child's local rect or to
 * the child's rendering state mark the desired width and height stale; both are recomputed lazily
 * from the child's local or auto-sized rect when read. Frame events from the owning widget are
 * hooked only while this component has listeners, and attaching or detaching the component
 * re-syncs those hooks, the cached active-state flags and the child's root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.ToolTips;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Children
{
  /// <summary>
  /// A <see cref="WidgetComponent"/> that manages a single <see cref="IChildWidget"/>.
  /// This class implements <see cref="IWidgetParent"/> and proxies many of its
  /// functions to its <see cref="Child"/>.
  /// </summary>
  [ReflectiveSerialization(Explicit = true)]
  public partial class WidgetSingleChild<TChild> : WidgetComponent, IWidgetParent, IDesiredSizeProvider, IWidgetStatus, IFrameEvents where TChild : class, IChildWidget
  {
    /// <summary>
    /// Occurs when <see cref="Child"/> has changed to a non-null value.
    /// </summary>
    public event EventHandler<ChildEventArgs<TChild>> ChildSet;

    /// <summary>
    /// Occurs when <see cref="Child"/> has changed from a non-null value to null.
    /// </summary>
    public event EventHandler<ChildEventArgs<TChild>> ChildUnset;

    #region IWidgetStatus Support

    /// <summary>
    /// Input status is forwarded to backing delegates raised by the widget input handlers and by
    /// attach/detach, so subscribers track the owning widget's input state.
    /// </summary>
    event EventHandler<EventArgs> IWidgetStatus.InputActivated
    {
      add { this.e_inputActivated += value; }
      remove { this.e_inputActivated -= value; }
    }

    event EventHandler<EventArgs> IWidgetStatus.InputDeactivated
    {
      add { this.e_inputDeactivated += value; }
      remove { this.e_inputDeactivated -= value; }
    }

    /// <summary>
    /// SelfInputActive is constant true, so these events can never fire and handlers are simply
    /// discarded.
    /// </summary>
    event EventHandler<EventArgs> IWidgetStatus.SelfInputActivated
    {
      add { }
      remove { }
    }

    event EventHandler<EventArgs> IWidgetStatus.SelfInputDeactivated
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Raised only while SelfActive holds, matching how IsRenderingActive combines the widget state
    /// with this component's own activation.
    /// </summary>
    event EventHandler<EventArgs> IWidgetStatus.RenderingActivated
    {
      add { this.e_renderingActivated += value; }
      remove { this.e_renderingActivated -= value; }
    }

    event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated
    {
      add { this.e_renderingDeactivated += value; }
      remove { this.e_renderingDeactivated -= value; }
    }

    /// <summary>
    /// Self rendering state is this component's own activation, so subscriptions go straight to
    /// Activated and Deactivated.
    /// </summary>
    event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated
    {
      add { this.Activated += value; }
      remove { this.Activated -= value; }
    }

    event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated
    {
      add { this.Deactivated += value; }
      remove { this.Deactivated -= value; }
    }

    /// <summary>
    /// The owning widget's descendant event is hooked when the first handler is added to either
    /// this event or its Descendents partner, and unhooked after the last handler of both is
    /// removed. The check sits before the add and after the remove, so the pair behaves as one
    /// shared count. With no widget attached, OnComponentAttached does the hooking later. Null
    /// handlers throw so they cannot skew the count.
    /// </summary>
    event EventHandler<EventArgs> IFrameEvents.BeforeFrameDraw
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_beforeDraw == null && this.e_beforeDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameDrawDescendents += this.OnWidgetBeforeFrameDraw;
        this.e_beforeDraw += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_beforeDraw -= value;
        if (this.e_beforeDraw == null && this.e_beforeDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameDrawDescendents -= this.OnWidgetBeforeFrameDraw;
      }
    }

    /// <summary>
    /// Shares the single upstream hook with BeforeFrameDraw; OnWidgetBeforeFrameDraw raises both,
    /// the plain event first.
    /// </summary>
    event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_beforeDraw == null && this.e_beforeDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameDrawDescendents += this.OnWidgetBeforeFrameDraw;
        this.e_beforeDrawDescendents += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_beforeDrawDescendents -= value;
        if (this.e_beforeDraw == null && this.e_beforeDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameDrawDescendents -= this.OnWidgetBeforeFrameDraw;
      }
    }

    /// <summary>
    /// Same paired hook scheme as the before-draw events, here on the owning widget's
    /// AfterFrameDrawDescendents.
    /// </summary>
    event EventHandler<EventArgs> IFrameEvents.AfterFrameDraw
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_afterDraw == null && this.e_afterDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameDrawDescendents += this.OnWidgetAfterFrameDraw;
        this.e_afterDraw += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_afterDraw -= value;
        if (this.e_afterDraw == null && this.e_afterDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameDrawDescendents -= this.OnWidgetAfterFrameDraw;
      }
    }

    event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_afterDraw == null && this.e_afterDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameDrawDescendents += this.OnWidgetAfterFrameDraw;
        this.e_afterDrawDescendents += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_afterDrawDescendents -= value;
        if (this.e_afterDraw == null && this.e_afterDrawDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameDrawDescendents -= this.OnWidgetAfterFrameDraw;
      }
    }

    /// <summary>
    /// Same paired hook scheme, on the owning widget's BeforeFrameInputDescendents.
    /// </summary>
    event EventHandler<EventArgs> IFrameEvents.BeforeFrameInput
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_beforeInput == null && this.e_beforeInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameInputDescendents += this.OnWidgetBeforeFrameInput;
        this.e_beforeInput += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_beforeInput -= value;
        if (this.e_beforeInput == null && this.e_beforeInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameInputDescendents -= this.OnWidgetBeforeFrameInput;
      }
    }

    event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_beforeInput == null && this.e_beforeInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameInputDescendents += this.OnWidgetBeforeFrameInput;
        this.e_beforeInputDescendents += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_beforeInputDescendents -= value;
        if (this.e_beforeInput == null && this.e_beforeInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).BeforeFrameInputDescendents -= this.OnWidgetBeforeFrameInput;
      }
    }

    /// <summary>
    /// Same paired hook scheme, on the owning widget's AfterFrameInputDescendents.
    /// </summary>
    event EventHandler<EventArgs> IFrameEvents.AfterFrameInput
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_afterInput == null && this.e_afterInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameInputDescendents += this.OnWidgetAfterFrameInput;
        this.e_afterInput += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_afterInput -= value;
        if (this.e_afterInput == null && this.e_afterInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameInputDescendents -= this.OnWidgetAfterFrameInput;
      }
    }

    event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
    {
      add
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (this.e_afterInput == null && this.e_afterInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameInputDescendents += this.OnWidgetAfterFrameInput;
        this.e_afterInputDescendents += value;
      }
      remove
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        this.e_afterInputDescendents -= value;
        if (this.e_afterInput == null && this.e_afterInputDescendents == null && this.Widget != null)
          ((IFrameEvents)this.Widget).AfterFrameInputDescendents -= this.OnWidgetAfterFrameInput;
      }
    }

    /// <summary>
    /// Self activation passes through to this component's own SelfActivated and SelfDeactivated
    /// events.
    /// </summary>
    event EventHandler<EventArgs> IWidgetStatus.SelfActivated
    {
      add { this.SelfActivated += value; }
      remove { this.SelfActivated -= value; }
    }

    event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated
    {
      add { this.SelfDeactivated += value; }
      remove { this.SelfDeactivated -= value; }
    }

    bool IWidgetStatus.SelfActive => SelfActive;

    /// <summary>
    /// Cached copy of the owning widget's input state, updated by the input handlers; it is false
    /// while detached.
    /// </summary>
    bool IWidgetStatus.IsInputActive => _widgetInputActive;

    /// <summary>
    /// Self input is treated as permanently active, which is why the self input events have no
    /// backing delegate.
    /// </summary>
    bool IWidgetStatus.SelfInputActive => true;

    /// <summary>
    /// Rendering counts as active only when the owning widget renders and this component is
    /// self-active; both conditions must hold.
    /// </summary>
    bool IWidgetStatus.IsRenderingActive => _widgetRenderingActive && SelfActive;

    bool IWidgetStatus.IsSelfRenderingActive => SelfActive;

    #endregion

    #region IWidgetParent Support

    /// <summary>
    /// Gets the <see cref="Rect"/> available for child widgets after it
    /// has been adjusted for padding or any other modifiers it may have.
    /// </summary>
    /// <value>
    /// The <see cref="Gui.Components.Rects.IRectProvider"/> that serves <see cref="Child"/> and its siblings
    /// with its available drawing region in screen space.
    /// </value>
    public IRectProvider RectProvider
    {
      get { return p_rectProvider; }
      set
      {
        if (value == null) throw new ArgumentNullException(nameof(value));
        // Reassigning the same instance does nothing. Otherwise the new provider's rect is
        // compared with the old one, and OnScreenRectChanged runs only when they differ.
        if (!ReferenceEquals(value, p_rectProvider))
        {
          // Stays null when no provider was set before, as on the constructor's first assignment.
          Rect? oldRect = null;
          if (p_rectProvider != null)
          {
            WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
            oldRect = p_rectProvider.ScreenRect;
          }
          p_rectProvider = value;
          // Hooks ScreenRectChanged on the new provider so later rect changes re-sync the client
          // rect.
          WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
          Rect newRect = p_rectProvider.ScreenRect;
          if (!Extensions.Equals<Rect>(oldRect, newRect))
          {
            // The args carry the new and previous rect, but OnScreenRectChanged reads the provider
            // directly and does not use them.
            OnScreenRectChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Gets or sets the child widget parented to this one.
    /// </summary>
    /// <value>
    /// The child widget.
    /// </value>
    [Serialize(Optional = true)]
    public TChild Child
    {
      get { return p_child; }
      set
      {
        // Assigning the current child again is a no-op, so neither ChildSet nor ChildUnset fires.
        if (!ReferenceEquals(value, p_child))
        {
          // Teardown undoes the attach steps: render node, parent, root, then handlers. ChildUnset
          // fires after the old child is fully detached, and it fires for any replaced child, even
          // when a new non-null child follows.
          if (p_child != null)
          {
            // Child still returns the old child here, because p_child is reassigned only
            // afterwards.
            _renderNode.Remove(Child.GetRenderNode());
            p_child.UnsetParent();
            p_child.SetRootRecursive(null);
            p_child.LocalRectChanged -= OnChildRectChanged;
            p_child.Status.RenderingActivated -= OnChildRenderingActivatedOrDeactivated;
            p_child.Status.RenderingDeactivated -= OnChildRenderingActivatedOrDeactivated;
            ChildUnset?.Invoke(this, new ChildEventArgs<TChild>(p_child));
          }
          p_child = value;
          // The root comes from the owning widget, or is null while the component is unattached;
          // OnComponentAttached and OnRootChanged set it later.
          if (p_child != null)
          {
            // Child can determine if it's being rendered based on status; no need to attach/detach - let it stay attached.
            p_child.SetRootRecursive(Widget?.Root);
            p_child.SetParent(this);
            _renderNode.Add(Child.GetRenderNode());
            // A new child changes the desired size, so both axes are marked stale before ChildSet
            // listeners run.
            InvalidateDesiredWidth();
            InvalidateDesiredHeight();
            p_child.LocalRectChanged += OnChildRectChanged;
            p_child.Status.RenderingActivated += OnChildRenderingActivatedOrDeactivated;
            p_child.Status.RenderingDeactivated += OnChildRenderingActivatedOrDeactivated;
            ChildSet?.Invoke(this, new ChildEventArgs<TChild>(p_child));
          }
          else
          {
            // Clearing the child also invalidates, and CalculateDesiredSizes then yields zero.
            InvalidateDesiredSizes();
          }
        }
      }
    }

    /// <summary>
    /// The child sees the client rect rather than RectProvider; OnScreenRectChanged keeps the two
    /// equal in screen space.
    /// </summary>
    IRectProvider IWidgetParent.RectProvider => _clientRect;
    IWidgetStatus IWidgetParent.WidgetStatus => this;
    IFrameEvents IWidgetParent.FrameEvents => this;
    /// <summary>
    /// Null while the component is not attached to a widget.
    /// </summary>
    IToolTipDisplay IWidgetParent.ToolTipDisplay => Widget?.GetToolTipDisplay();

    /// <summary>
    /// Initializes a new instance of the <see cref="WidgetSingleChild{TChild}" /> class.
    /// </summary>
    /// <param name="rectProvider">The rect provider of this instance.</param>
    public WidgetSingleChild(IRectProvider rectProvider)
    {
      if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));
      // The client rect must exist before RectProvider is assigned, because the setter may call
      // OnScreenRectChanged, which writes into it.
      _clientRect = new SimpleRectProvider(Rect.Zero, this);
      this.RectProvider = rectProvider;
      // Runs even if the setter already synced, so construction always ends with the client rect
      // matching the provider and both desired sizes marked stale.
      OnScreenRectChanged(null, null);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WidgetSingleChild{TChild}" /> class.
    /// </summary>
    /// <param name="rectProvider">The rect provider of this instance.</param>
    /// <param name="child">The child of this instance.</param>
    public WidgetSingleChild(IRectProvider rectProvider, TChild child) : this(rectProvider)
    {
      // Assigned only after the base constructor has set up the client rect, so the child has a
      // valid parent rect when SetParent runs.
      this.Child = child;
    }

    /// <summary>
    /// Children may always auto-size on both axes inside this parent.
    /// </summary>
    bool IWidgetParent.SuppressChildAutoWidth(Widget widget)
    {
      return false;
    }

    bool IWidgetParent.SuppressChildAutoHeight(Widget widget)
    {
      return false;
    }

    /// <summary>
    /// Raised by InvalidateDesiredWidth and InvalidateDesiredHeight on each transition to stale.
    /// </summary>
    event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
    {
      add { this.e_desiredScreenWidthPotentiallyChanged += value; }
      remove { this.e_desiredScreenWidthPotentiallyChanged -= value; }
    }

    event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
    {
      add { this.e_desiredScreenHeightPotentiallyChanged += value; }
      remove { this.e_desiredScreenHeightPotentiallyChanged -= value; }
    }

    /// <summary>
    /// Reading either axis recomputes both if stale, so width and height come from the same
    /// calculation.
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
    /// Only a child that is also a Widget is chained; an IChildWidget that is not a Widget is
    /// skipped.
    /// </summary>
    protected internal override IEnumerable<Widget> GetChainedWidgets()
    {
      if (this.Child is Widget child)
        yield return child;
    }
    
    /// <summary>
    /// Hit testing is delegated entirely to the child, so with no Widget child nothing is reported
    /// under the point.
    /// </summary>
    protected internal override IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
    {
      if (this.Child is Widget child)
        return child.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition);
      return Enumerable.Empty<Widget>();
    }

    protected void InvalidateDesiredSizes()
    {
      InvalidateDesiredWidth();
      InvalidateDesiredHeight();
    }

    /// <summary>
    /// The event fires only on the transition to stale, so repeated invalidations before the next
    /// read raise it once. A read of the desired size re-arms it.
    /// </summary>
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
    /// Recomputes both axes in one call and clears both flags, so a following height read does no
    /// extra work.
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
    /// Desired size is the child's bottom-right corner in this parent's local space, covering the
    /// child's offset as well as its extent; it is zero when there is no child.
    /// </summary>
    protected virtual Vector2D CalculateDesiredSizes()
    {
      return this.Child != null ? GetChildDesiredRect().BottomRightCorner : Vector2D.Zero;
    }

    /// <summary>
    /// Starts from the child's local rect and, on each auto-sized axis, replaces the extent with
    /// the desired one while keeping the anchor point fixed. Example: X 10, width 100 and anchor X
    /// 0.5 give an anchor position of 60; a desired width of 40 then yields X 40 and width 40,
    /// still centred on 60. Callers must ensure Child is non-null.
    /// </summary>
    protected Rect GetChildDesiredRect()
    {
      Rect result = Child.LocalRect;
      if (Child is Widget widget)
      {
        if (widget.AutoSize.AutoWidthMode != WidgetAutoSizeMode.None)
        {
          float desiredWidth = widget.AutoSize.DesiredScreenWidth;
          float relativeXPos = result.X + result.Width * widget.AutoSize.Anchor.X;
          result.X = relativeXPos - desiredWidth * widget.AutoSize.Anchor.X;
          result.Width = desiredWidth;
        }

        if (widget.AutoSize.AutoHeightMode != WidgetAutoSizeMode.None)
        {
          float desiredHeight = widget.AutoSize.DesiredScreenHeight;
          float relativeYPos = result.Y + result.Height * widget.AutoSize.Anchor.Y;
          result.Y = relativeYPos - desiredHeight * widget.AutoSize.Anchor.Y;
          result.Height = desiredHeight;
        }
      }

      return result;
    }

    /// <summary>
    /// Entering is handled exactly like staying, including the client-rect check.
    /// </summary>
    protected internal override bool OnMouseEntered()
    {
      return OnMouseStayed();
    }

    protected internal override bool OnMouseStayed()
    {
      // Only the client rect counts; a mouse inside the widget but outside the client rect is
      // handled as a leave below.
      bool mouseInClientRect = _clientRect.ScreenRect.Contains(Root.UIMouseLocation);
      if (mouseInClientRect)
      {
        _isMouseOver = true;
        // While the child handles the mouse, OnMouseLeft only queues the leave, so it runs after
        // the child returns rather than in the middle of its handling.
        _isProcessingMouseStayed = true;
        bool result = this.Child?.OnMouseInParent(false) ?? false;
        _isProcessingMouseStayed = false;
        // A leave queued during the child's handling is applied now, clearing _isMouseOver and
        // notifying the child.
        if (_hasQueuedMouseLeft)
        {
          ProcessMouseLeft();
          _hasQueuedMouseLeft = false;
        }
        return result;
      }

      // Mouse might be within MouseOverRect, but not our _clientRect.
      OnMouseLeft();
      return false;
    }

    protected internal override void OnMouseLeft()
    {
      // Does nothing unless the mouse was over the client rect, so repeated leaves notify the
      // child only once.
      if (_isMouseOver)
      {
        if (_isProcessingMouseStayed)
        {
          _hasQueuedMouseLeft = true;
          return;
        }
        ProcessMouseLeft();
      }
    }

    protected internal override void OnUIScaleChanged(float newScale)
    {
      // Scale changes pass straight through to the child, if any.
      this.Child?.OnUIScaleChanged(newScale);
    }

    private void ProcessMouseLeft()
    {
      _isMouseOver = false;
      this.Child?.OnMouseLeftParent();
    }

    /// <summary>
    /// Hooks any frame events that gained listeners while unattached; the conditions match the
    /// paired add/remove logic, so each upstream hook exists at most once.
    /// </summary>
    protected override void OnComponentAttached(Widget widget)
    {
      if (e_beforeDraw != null || e_beforeDrawDescendents != null)
        ((IFrameEvents)this.Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
      if (e_afterDraw != null || e_afterDrawDescendents != null)
        ((IFrameEvents)this.Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
      if (e_beforeInput != null || e_beforeInputDescendents != null)
        ((IFrameEvents)this.Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
      if (e_afterInput != null || e_afterInputDescendents != null)
        ((IFrameEvents)this.Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;

      // Attach to active state events and hook in some custom events for our status indicator.
      this.Widget.RenderingActivated += OnWidgetRenderingActivated;
      this.Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;
      // Seeds the cached state from the widget and raises activated at once if it is already
      // active, so listeners do not wait for the next transition.
      _widgetRenderingActive = this.Widget.IsRenderingActive;
      if (_widgetRenderingActive && SelfActive)
        e_renderingActivated?.Invoke(this, EventArgs.Empty);

      this.Widget.InputActivated += OnWidgetInputActivated;
      this.Widget.InputDeactivated += OnWidgetInputDeactivated;
      _widgetInputActive = this.Widget.IsInputActive;
      if (_widgetInputActive)
        e_inputActivated?.Invoke(this, EventArgs.Empty);

      // Gives the child the new widget's root now and keeps it current through RootChanged.
      this.Child?.SetRootRecursive(widget.Root);
      widget.RootChanged += OnRootChanged;
    }

    /// <summary>
    /// Mirrors attach: unhooks frame events, reports input and rendering as deactivated if they
    /// were active, and clears the child's root. Rendering-deactivated fires only when SelfActive,
    /// as it would have been reported active only then.
    /// </summary>
    protected override void OnComponentDetached(Widget widget)
    {
      if (e_beforeDraw != null || e_beforeDrawDescendents != null)
        ((IFrameEvents)this.Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
      if (e_afterDraw != null || e_afterDrawDescendents != null)
        ((IFrameEvents)this.Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
      if (e_beforeInput != null || e_beforeInputDescendents != null)
        ((IFrameEvents)this.Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
      if (e_afterInput != null || e_afterInputDescendents != null)
        ((IFrameEvents)this.Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;

      this.Widget.InputActivated -= OnWidgetInputActivated;
      this.Widget.InputDeactivated -= OnWidgetInputDeactivated;
      if (_widgetInputActive)
      {
        _widgetInputActive = false;
        e_inputDeactivated?.Invoke(this, EventArgs.Empty);
      }

      this.Widget.RenderingActivated -= OnWidgetRenderingActivated;
      this.Widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;
      if (_widgetRenderingActive)
      {
        _widgetRenderingActive = false;
        if (SelfActive)
          e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
      }
      widget.RootChanged -= OnRootChanged;
      this.Child?.SetRootRecursive(null);
    }

    private void OnRootChanged(object sender, EventArgs e)
    {
      // Keeps the whole child subtree on the owning widget's current root.
      this.Child?.SetRootRecursive(this.Widget.Root);
    }

    /// <summary>
    /// Copies the provider's screen rect into the client rect. Any child rect-change notifications
    /// raised during the copy are ignored by the flag, and the two invalidations that follow cover
    /// them once.
    /// </summary>
    private void OnScreenRectChanged(object sender, RectEventArgs e)
    {
      _suppressChildRectChanged = true;
      _clientRect.ScreenRect = this.RectProvider.ScreenRect;
      _suppressChildRectChanged = false;
      InvalidateDesiredWidth();
      InvalidateDesiredHeight();
    }

    private void OnChildRectChanged(object sender, RectEventArgs e)
    {
      // Child moves or resizes made on their own change the bottom-right corner, so both axes are
      // marked stale.
      if (!_suppressChildRectChanged)
      {
        InvalidateDesiredWidth();
        InvalidateDesiredHeight();
      }
    }

    /// <summary>
    /// A child starting or stopping rendering can change its desired size, so both axes are marked
    /// stale.
    /// </summary>
    private void OnChildRenderingActivatedOrDeactivated(object sender, EventArgs e)
    {
      InvalidateDesiredWidth();
      InvalidateDesiredHeight();
    }

    private void OnWidgetInputActivated(object sender, EventArgs e)
    {
      // Guards against duplicate notifications, so listeners see only real transitions.
      if (!_widgetInputActive)
      {
        _widgetInputActive = true;
        e_inputActivated?.Invoke(this, EventArgs.Empty);
      }
    }

    private void OnWidgetInputDeactivated(object sender, EventArgs e)
    {
      if (_widgetInputActive)
      {
        _widgetInputActive = false;
        e_inputDeactivated?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Plain handlers run before the Descendents handlers; both are driven by the owning widget's
    /// descendant event.
    /// </summary>
    private void OnWidgetBeforeFrameDraw(object sender, EventArgs e)
    {
      e_beforeDraw?.Invoke(this, EventArgs.Empty);
      e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);
    }

    private void OnWidgetRenderingActivated(object sender, EventArgs e)
    {
      // Rendering-activated is raised only if this component is also self-active, matching
      // IsRenderingActive.
      if (!_widgetRenderingActive)
      {
        _widgetRenderingActive = true;
        if (SelfActive)
          e_renderingActivated?.Invoke(this, EventArgs.Empty);
      }
    }

    private void OnWidgetRenderingDeactivated(object sender, EventArgs e)
    {
      if (_widgetRenderingActive)
      {
        _widgetRenderingActive = false;
        if (SelfActive)
          e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
      }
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
  /// Provides data for events relating to a child widget.
  /// </summary>
  /// <typeparam name="TChild">The type of child.</typeparam>
  public class ChildEventArgs<TChild> : EventArgs where TChild : IChildWidget
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ChildEventArgs{TChild}"/> class.
    /// </summary>
    /// <param name="child">The child.</param>
    public ChildEventArgs(TChild child)
    {
      // Stores the child the event refers to; for ChildUnset this is the child that was removed.
      this.Child = child;
    }

    /// <summary>
    /// Gets the child.
    /// </summary>
    public TChild Child { get; }
  }
}
