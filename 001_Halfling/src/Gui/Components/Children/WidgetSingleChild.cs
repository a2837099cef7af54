/*
 * A widget component that holds at most one child widget and acts as its parent. It gives the
 * child a client rectangle copied from an IRectProvider, and works out a desired size from the
 * child's local rect and auto-size settings. It also relays input, rendering and frame events from
 * the widget it is attached to. Rect changes, child swaps and child rendering toggles all mark the
 * cached desired size dirty, and it is only recalculated when it is read. Mouse input goes to the
 * child, and a leave that arrives while a stay is being handled waits until the stay finishes.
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
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetSingleChild<TChild> : WidgetComponent, IWidgetParent where TChild : class, IChildWidget
	{
		/// <summary>
		/// Source of the screen rectangle. Null throws and assigning the current instance does
		/// nothing. When the provider is replaced, the old and new screen rects are compared, and
		/// if they differ OnScreenRectChanged runs at once so _clientRect matches the new provider
		/// without waiting for its next change event.
		/// </summary>
		public IRectProvider RectProvider
		{
			get => p_rectProvider;
			set
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(value == p_rectProvider) return;
				Rect? oldScreenRect = null;
				if(p_rectProvider != null)
				{
					WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
					oldScreenRect = p_rectProvider.ScreenRect;
				}
				p_rectProvider = value;
				WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
				Rect newScreenRect = p_rectProvider.ScreenRect;
				// oldScreenRect is nullable, so on the first assignment (from the constructor) it
				// is null, Equals is false, and the handler always runs.
				if(!object.Equals(oldScreenRect, newScreenRect)) OnScreenRectChanged(p_rectProvider, new RectEventArgs(newScreenRect, oldScreenRect));
			}
		}
		/// <summary>
		/// The setter fully unhooks the old child (render node, parent, root, handlers) and raises
		/// ChildUnset before it stores the new one. The new child is then wired and ChildSet is
		/// raised last, so listeners see a fully attached child. Setting null still invalidates, so
		/// the desired size falls back to zero.
		/// </summary>
		[Serialize(Optional = true)]
		public TChild Child
		{
			get => p_child;
			set
			{
				if(value == p_child) return;
				if(p_child != null)
				{
					_renderNode.Remove(Child.GetRenderNode());
					p_child.UnsetParent();
					p_child.SetRootRecursive(null);
					p_child.LocalRectChanged -= OnChildRectChanged;
					p_child.Status.RenderingActivated -= OnChildRenderingActivatedOrDeactivated;
					p_child.Status.RenderingDeactivated -= OnChildRenderingActivatedOrDeactivated;
					ChildUnset?.Invoke(this, new ChildEventArgs<TChild>(p_child));
				}
				p_child = value;
				if(p_child != null)
				{
					// The root is pushed before SetParent. If this component is not yet attached,
					// Widget is null and the child gets a null root until OnComponentAttached
					// calls SetRootRecursive.
					p_child.SetRootRecursive(Widget?.Root);
					p_child.SetParent(this);
					_renderNode.Add(Child.GetRenderNode());
					InvalidateDesiredWidth();
					InvalidateDesiredHeight();
					p_child.LocalRectChanged += OnChildRectChanged;
					p_child.Status.RenderingActivated += OnChildRenderingActivatedOrDeactivated;
					p_child.Status.RenderingDeactivated += OnChildRenderingActivatedOrDeactivated;
					ChildSet?.Invoke(this, new ChildEventArgs<TChild>(p_child));
				}
				else
				{
					InvalidateDesiredWidth();
					InvalidateDesiredHeight();
				}
			}
		}

		/// <summary>
		/// _clientRect must exist before RectProvider is assigned, because the setter's first call
		/// to OnScreenRectChanged writes into it. The handler ignores its arguments, so the
		/// trailing call with nulls just resyncs the client rect and invalidates the desired size
		/// again.
		/// </summary>
		public WidgetSingleChild(IRectProvider rectProvider)
		{
			if(rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));
			_clientRect = new SimpleRectProvider(Rect.Zero, this);
			RectProvider = rectProvider;
			OnScreenRectChanged(null, null);
		}
		public WidgetSingleChild(IRectProvider rectProvider, TChild child) : this(rectProvider)
		{
			Child = child;
		}

		/// <summary>
		/// This is the status the child sees through IWidgetParent.WidgetStatus. Input activity
		/// follows only the host widget, while rendering needs both the host's rendering state and
		/// this component's SelfActive. Self input is reported as always on, so the SelfInput
		/// events below keep no handlers.
		/// </summary>
		bool IWidgetStatus.SelfActive => SelfActive;
		bool IWidgetStatus.IsInputActive => _widgetInputActive;
		bool IWidgetStatus.SelfInputActive => true;
		bool IWidgetStatus.IsRenderingActive => _widgetRenderingActive && SelfActive;
		bool IWidgetStatus.IsSelfRenderingActive => SelfActive;
		/// <summary>
		/// The child's parent rect is _clientRect, not the RectProvider itself, so the child only
		/// ever sees rects that went through OnScreenRectChanged.
		/// </summary>
		IRectProvider IWidgetParent.RectProvider => _clientRect;
		IWidgetStatus IWidgetParent.WidgetStatus => this;
		IFrameEvents IWidgetParent.FrameEvents => this;
		IToolTipDisplay IWidgetParent.ToolTipDisplay => Widget?.GetToolTipDisplay();
		bool IWidgetParent.SuppressChildAutoWidth(Widget widget) => false;
		bool IWidgetParent.SuppressChildAutoHeight(Widget widget) => false;
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
		{
			add => e_desiredScreenWidthPotentiallyChanged += value;
			remove => e_desiredScreenWidthPotentiallyChanged -= value;
		}
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
		{
			add => e_desiredScreenHeightPotentiallyChanged += value;
			remove => e_desiredScreenHeightPotentiallyChanged -= value;
		}
		/// <summary>
		/// Both desired-size getters are lazy: they recalculate only if the matching dirty flag is
		/// set, and otherwise return the cached _desiredSize.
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
		event EventHandler<EventArgs> IWidgetStatus.InputActivated
		{
			add => e_inputActivated += value;
			remove => e_inputActivated -= value;
		}
		event EventHandler<EventArgs> IWidgetStatus.InputDeactivated
		{
			add => e_inputDeactivated += value;
			remove => e_inputDeactivated -= value;
		}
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
		event EventHandler<EventArgs> IWidgetStatus.RenderingActivated
		{
			add => e_renderingActivated += value;
			remove => e_renderingActivated -= value;
		}
		event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated
		{
			add => e_renderingDeactivated += value;
			remove => e_renderingDeactivated -= value;
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated
		{
			add => Activated += value;
			remove => Activated -= value;
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated
		{
			add => Deactivated += value;
			remove => Deactivated -= value;
		}
		/// <summary>
		/// Each frame event pair (for example BeforeFrameDraw and BeforeFrameDrawDescendents)
		/// shares one subscription to the host widget's matching Descendents event. It is added
		/// when the first handler of either event arrives and removed once both are empty. While
		/// Widget is null nothing is hooked, and OnComponentAttached hooks it later. Null handlers
		/// throw.
		/// </summary>
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDraw
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
				e_beforeDraw += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_beforeDraw -= value;
				if(e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
				e_beforeDrawDescendents += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_beforeDrawDescendents -= value;
				if(e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.AfterFrameDraw
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
				e_afterDraw += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_afterDraw -= value;
				if(e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
				e_afterDrawDescendents += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_afterDrawDescendents -= value;
				if(e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInput
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
				e_beforeInput += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_beforeInput -= value;
				if(e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
				e_beforeInputDescendents += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_beforeInputDescendents -= value;
				if(e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.AfterFrameInput
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;
				e_afterInput += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_afterInput -= value;
				if(e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			}
		}
		event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				if(e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;
				e_afterInputDescendents += value;
			}
			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				e_afterInputDescendents -= value;
				if(e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			}
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfActivated
		{
			add => SelfActivated += value;
			remove => SelfActivated -= value;
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated
		{
			add => SelfDeactivated += value;
			remove => SelfDeactivated -= value;
		}
		/// <summary>
		/// Raised by the Child setter after the new child is fully wired (ChildSet) or after the
		/// old one is fully unwired (ChildUnset).
		/// </summary>
		public event EventHandler<ChildEventArgs<TChild>> ChildSet;
		public event EventHandler<ChildEventArgs<TChild>> ChildUnset;

		/// <summary>
		/// A child that implements IChildWidget but is not a Widget yields nothing here and is
		/// never hit-tested below.
		/// </summary>
		protected internal override IEnumerable<Widget> GetChainedWidgets()
		{
			if(Child is Widget childWidget) yield return childWidget;
		}
		/// <summary>
		/// Hit testing is handed entirely to the child with the same options. With no Widget child,
		/// the result is empty.
		/// </summary>
		protected internal override IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
		{
			if(Child is Widget childWidget) return childWidget.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition);
			return Enumerable.Empty<Widget>();
		}

		protected void InvalidateDesiredSizes()
		{
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
		}
		/// <summary>
		/// The event is raised only when the flag goes from clean to dirty, so many invalidations
		/// between two reads give one notification. The flag is cleared only by a desired-size
		/// getter.
		/// </summary>
		protected virtual void InvalidateDesiredWidth()
		{
			if(_needsRefreshDesiredWidth) return;
			_needsRefreshDesiredWidth = true;
			e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}
		protected virtual void InvalidateDesiredHeight()
		{
			if(_needsRefreshDesiredHeight) return;
			_needsRefreshDesiredHeight = true;
			e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Clears both flags because CalculateDesiredSizes produces width and height together. For
		/// example, reading the width after both were invalidated also leaves a fresh height in the
		/// cache.
		/// </summary>
		private void RefreshDesiredWidth()
		{
			if(!_needsRefreshDesiredWidth) return;
			_desiredSize = CalculateDesiredSizes();
			_needsRefreshDesiredWidth = false;
			_needsRefreshDesiredHeight = false;
		}
		private void RefreshDesiredHeight()
		{
			if(!_needsRefreshDesiredHeight) return;
			_desiredSize = CalculateDesiredSizes();
			_needsRefreshDesiredHeight = false;
			_needsRefreshDesiredWidth = false;
		}
		/// <summary>
		/// The desired size is the bottom-right corner of the child's desired rect, so the child's
		/// offset counts. A child at X=10 with desired width 50 asks for a width of 60.
		/// </summary>
		protected virtual Vector2D CalculateDesiredSizes()
		{
			if(Child != null) return GetChildDesiredRect().BottomRight;
			return Vector2D.Zero;
		}
		/// <summary>
		/// Callers must ensure Child is non-null. For each axis with auto-size enabled, the child's
		/// desired length replaces its current one while the anchor point stays fixed. Example:
		/// X=10, Width=100, anchor 0.5, desired width 40 gives an anchor x of 10+50=60, a new X of
		/// 60-20=40, and Width=40, so the centre stays at 60.
		/// </summary>
		protected Rect GetChildDesiredRect()
		{
			Rect rect = Child.LocalRect;
			if(Child is Widget childWidget)
			{
				if(childWidget.AutoSize.AutoWidthMode != AutoSizeMode.Disable)
				{
					float width = childWidget.AutoSize.DesiredScreenWidth;
					float x = rect.X + rect.Width*childWidget.AutoSize.Anchor.X;
					rect.X = x - (width*childWidget.AutoSize.Anchor.X);
					rect.Width = width;
				}
				if(childWidget.AutoSize.AutoHeightMode != AutoSizeMode.Disable)
				{
					float height = childWidget.AutoSize.DesiredScreenHeight;
					float y = rect.Y + rect.Height*childWidget.AutoSize.Anchor.Y;
					rect.Y = y - (height*childWidget.AutoSize.Anchor.Y);
					rect.Height = height;
				}
			}
			return rect;
		}

		/// <summary>
		/// Entering is handled exactly like staying, so the client-rect check and forwarding apply
		/// on the first frame too.
		/// </summary>
		protected internal override bool OnMouseEntered()
		{
			return OnMouseStayed();
		}
		/// <summary>
		/// The mouse is forwarded only while it is inside the client screen rect; outside, this
		/// counts as a leave and returns false. While the child handles the stay, a reentrant
		/// OnMouseLeft is only queued and then run after the child returns, so the child is never
		/// told it left in the middle of OnMouseInParent.
		/// </summary>
		protected internal override bool OnMouseStayed()
		{
			if(_clientRect.ScreenRect.Contains(Root.UIMouseLocation))
			{
				_isMouseOver = true;
				_isProcessingMouseStayed = true;
				// The child's answer becomes this method's result; with no child the result is
				// false.
				bool ret = Child?.OnMouseInParent(false) ?? false;
				_isProcessingMouseStayed = false;
				if(_hasQueuedMouseLeft)
				{
					ProcessMouseLeft();
					_hasQueuedMouseLeft = false;
				}
				return ret;
			}
			OnMouseLeft();
			return false;
		}
		/// <summary>
		/// Does nothing unless the mouse was recorded as over the client rect, so repeated leaves
		/// reach the child only once.
		/// </summary>
		protected internal override void OnMouseLeft()
		{
			if(_isMouseOver)
			{
				if(_isProcessingMouseStayed) _hasQueuedMouseLeft = true;
				else ProcessMouseLeft();
			}
		}
		/// <summary>
		/// Scale changes are passed straight to the child; without a child nothing happens.
		/// </summary>
		protected internal override void OnUIScaleChanged(float newScale)
		{
			Child?.OnUIScaleChanged(newScale);
		}

		/// <summary>
		/// Clears the over flag before notifying the child, so a later leave during that call is
		/// ignored.
		/// </summary>
		private void ProcessMouseLeft()
		{
			_isMouseOver = false;
			Child?.OnMouseLeftParent();
		}

		/// <summary>
		/// Hooks host frame events for any pairs that already got handlers while Widget was null.
		/// It then copies the host's rendering and input state and raises the matching activated
		/// events. Rendering is raised only if SelfActive is also set, in line with
		/// IsRenderingActive. Finally it gives the child the host's root and follows later root
		/// changes.
		/// </summary>
		protected override void OnComponentAttached(Widget widget)
		{
			if(e_beforeDraw != null || e_beforeDrawDescendents != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
			if(e_afterDraw != null || e_afterDrawDescendents != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
			if(e_beforeInput != null || e_beforeInputDescendents != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
			if(e_afterInput != null || e_afterInputDescendents != null) ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;
			Widget.RenderingActivated += OnWidgetRenderingActivated;
			Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;
			_widgetRenderingActive = Widget.IsRenderingActive;
			if(_widgetRenderingActive && SelfActive) e_renderingActivated?.Invoke(this, EventArgs.Empty);
			Widget.InputActivated += OnWidgetInputActivated;
			Widget.InputDeactivated += OnWidgetInputDeactivated;
			_widgetInputActive = Widget.IsInputActive;
			if(_widgetInputActive) e_inputActivated?.Invoke(this, EventArgs.Empty);
			Child?.SetRootRecursive(widget.Root);
			widget.RootChanged += OnRootChanged;
		}
		/// <summary>
		/// Reverses OnComponentAttached. Deactivation events are raised only for states that were
		/// on, so every activation seen by listeners is paired with one deactivation. The child's
		/// root is cleared last.
		/// </summary>
		protected override void OnComponentDetached(Widget widget)
		{
			if(e_beforeDraw != null || e_beforeDrawDescendents != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			if(e_afterDraw != null || e_afterDrawDescendents != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			if(e_beforeInput != null || e_beforeInputDescendents != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			if(e_afterInput != null || e_afterInputDescendents != null) ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			Widget.InputActivated -= OnWidgetInputActivated;
			Widget.InputDeactivated -= OnWidgetInputDeactivated;
			if(_widgetInputActive)
			{
				_widgetInputActive = false;
				e_inputDeactivated?.Invoke(this, EventArgs.Empty);
			}
			Widget.RenderingActivated -= OnWidgetRenderingActivated;
			Widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;
			if(_widgetRenderingActive)
			{
				_widgetRenderingActive = false;
				if(SelfActive) e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
			}
			widget.RootChanged -= OnRootChanged;
			Child?.SetRootRecursive(null);
		}
		/// <summary>
		/// Keeps the child's whole subtree on the same root as the host widget.
		/// </summary>
		private void OnRootChanged(object sender, EventArgs e)
		{
			Child?.SetRootRecursive(Widget.Root);
		}

		/// <summary>
		/// While _clientRect is being updated, any child LocalRectChanged that fires is skipped by
		/// OnChildRectChanged. The two invalidations afterwards cover that case with a single pass.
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
		/// Any change to the child's local rect can move its bottom-right corner, which is the
		/// desired size, unless the change came from a client rect update.
		/// </summary>
		private void OnChildRectChanged(object sender, RectEventArgs e)
		{
			if(!_suppressChildRectChanged)
			{
				InvalidateDesiredWidth();
				InvalidateDesiredHeight();
			}
		}
		/// <summary>
		/// Marks both axes dirty so the next desired-size read recalculates from the child after
		/// its rendering state changes.
		/// </summary>
		private void OnChildRenderingActivatedOrDeactivated(object sender, EventArgs e)
		{
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
		}

		/// <summary>
		/// The guard makes the handler idempotent, so an activation already captured in
		/// OnComponentAttached is not raised twice.
		/// </summary>
		private void OnWidgetInputActivated(object sender, EventArgs e)
		{
			if(_widgetInputActive) return;
			_widgetInputActive = true;
			e_inputActivated?.Invoke(this, EventArgs.Empty);
		}
		private void OnWidgetInputDeactivated(object sender, EventArgs e)
		{
			if(!_widgetInputActive) return;
			_widgetInputActive = false;
			e_inputDeactivated?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Handlers on this component's own event run before handlers on its Descendents event, and
		/// both run inside the host's Descendents event.
		/// </summary>
		private void OnWidgetBeforeFrameDraw(object sender, EventArgs e)
		{
			e_beforeDraw?.Invoke(this, EventArgs.Empty);
			e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// The state is tracked even when SelfActive is false, but the outward event is raised only
		/// when SelfActive is set, matching IsRenderingActive.
		/// </summary>
		private void OnWidgetRenderingActivated(object sender, EventArgs e)
		{
			if(_widgetRenderingActive) return;
			_widgetRenderingActive = true;
			if(SelfActive) e_renderingActivated?.Invoke(this, EventArgs.Empty);
		}
		private void OnWidgetRenderingDeactivated(object sender, EventArgs e)
		{
			if(!_widgetRenderingActive) return;
			_widgetRenderingActive = false;
			if(SelfActive) e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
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

	public partial class ChildEventArgs<TChild> : EventArgs where TChild : IChildWidget
	{
		/// <summary>
		/// Holds the child that was just set or unset; the Child setter creates one for each event
		/// it raises.
		/// </summary>
		public ChildEventArgs(TChild child)
		{
			Child = child;
		}
	}
}
