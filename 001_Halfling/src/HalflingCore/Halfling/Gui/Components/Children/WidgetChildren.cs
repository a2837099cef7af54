/*
 * Keeps the ordered child list of a widget and holds three other structures in step with it: a
 * render node with one toggle node per child at the same index, a visible-children list in the
 * same relative order, and a dictionary of per-child info. Insert and RemoveAt are the only places
 * that attach or detach a child; Add, the indexer, Remove and Clear all go through them. Three
 * nested screen rects (clip, client and offset client) are derived from a rect provider, two
 * paddings and an optional offset, and children are culled against the clip rect. Desired size and
 * contents bounds are cached behind dirty flags, and frame and status events from the owning
 * widget are forwarded to subscribers.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Values;
using Halfling.Graphics.RenderTrees;
using Halfling.Input.Interface;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

#endregion

namespace Halfling.Gui.Components.Children {
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetChildren<TChild> : WidgetComponent, IList<TChild>, IWidgetParent, IGenericSerializable, IGenericContentDeserializable where TChild : class, IChildWidget {
		#region Events

		/// <summary>
		/// Raised at the end of Insert, after the child has been parented, given a render toggle
		/// and subscribed to. ChildRemoved is raised at the end of RemoveAt, after the child has
		/// been fully detached.
		/// </summary>
		public event EventHandler<ChildEventArgs<TChild>> ChildAdded;
		public event EventHandler<ChildEventArgs<TChild>> ChildRemoved;

		/// <summary>
		/// Raised by MoveChild only when the index actually changes, and by every Sort overload
		/// even when the order stays the same. Insert and RemoveAt do not raise it.
		/// </summary>
		public event EventHandler<EventArgs> ChildOrderChanged;

		/// <summary>
		/// These three events are forwarded to the internal clip rect provider, whose rect is the
		/// provider's screen rect shrunk by ClipPadding.
		/// </summary>
		public event EventHandler<RectEventArgs> ClipScreenRectChanged {
			add { _clipRect.ScreenRectChanged += value; }
			remove { _clipRect.ScreenRectChanged -= value; }
		}
		public event EventHandler<RectEventArgs> ClipScreenRectLocationChanged {
			add { _clipRect.ScreenRectLocationChanged += value; }
			remove { _clipRect.ScreenRectLocationChanged -= value; }
		}
		public event EventHandler<RectEventArgs> ClipScreenRectSizeChanged {
			add { _clipRect.ScreenRectSizeChanged += value; }
			remove { _clipRect.ScreenRectSizeChanged -= value; }
		}
		/// <summary>
		/// Forwarded to the client rect provider, whose rect is the clip rect further shrunk by
		/// BorderPadding.
		/// </summary>
		public event EventHandler<RectEventArgs> ClientScreenRectChanged {
			add { _clientRect.ScreenRectChanged += value; }
			remove { _clientRect.ScreenRectChanged -= value; }
		}
		public event EventHandler<RectEventArgs> ClientScreenRectLocationChanged {
			add { _clientRect.ScreenRectLocationChanged += value; }
			remove { _clientRect.ScreenRectLocationChanged -= value; }
		}
		public event EventHandler<RectEventArgs> ClientScreenRectSizeChanged {
			add { _clientRect.ScreenRectSizeChanged += value; }
			remove { _clientRect.ScreenRectSizeChanged -= value; }
		}
		/// <summary>
		/// Forwarded to the offset client rect provider, whose rect is the client rect moved by
		/// OffsetProvider's value. This is also the rect handed to children through
		/// IWidgetParent.RectProvider.
		/// </summary>
		public event EventHandler<RectEventArgs> OffsetClientScreenRectChanged {
			add { _offsetClientRect.ScreenRectChanged += value; }
			remove { _offsetClientRect.ScreenRectChanged -= value; }
		}
		public event EventHandler<RectEventArgs> OffsetClientScreenRectLocationChanged {
			add { _offsetClientRect.ScreenRectLocationChanged += value; }
			remove { _offsetClientRect.ScreenRectLocationChanged -= value; }
		}
		public event EventHandler<RectEventArgs> OffsetClientScreenRectSizeChanged {
			add { _offsetClientRect.ScreenRectSizeChanged += value; }
			remove { _offsetClientRect.ScreenRectSizeChanged -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.InputActivated {
			add { e_inputActivated += value; }
			remove { e_inputActivated -= value; }
		}
		event EventHandler<EventArgs> IWidgetStatus.InputDeactivated {
			add { e_inputDeactivated += value; }
			remove { e_inputDeactivated -= value; }
		}
		/// <summary>
		/// Handlers are discarded because SelfInputActive always reports true, so there is no
		/// change to report.
		/// </summary>
		event EventHandler<EventArgs> IWidgetStatus.SelfInputActivated {
			add { }
			remove { }
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfInputDeactivated {
			add { }
			remove { }
		}
		event EventHandler<EventArgs> IWidgetStatus.RenderingActivated {
			add { e_renderingActivated += value; }
			remove { e_renderingActivated -= value; }
		}
		event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated {
			add { e_renderingDeactivated += value; }
			remove { e_renderingDeactivated -= value; }
		}
		/// <summary>
		/// Self rendering activation of this component maps directly onto the component's own
		/// Activated and Deactivated events.
		/// </summary>
		event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated {
			add { Activated += value; }
			remove { Activated -= value; }
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated {
			add { Deactivated += value; }
			remove { Deactivated -= value; }
		}
		/// <summary>
		/// BeforeFrameDraw and BeforeFrameDrawDescendents share a single subscription to the
		/// widget's BeforeFrameDrawDescendents. It is taken when the first handler of the pair
		/// arrives and dropped when the last one leaves. If no widget is attached yet,
		/// OnComponentAttached takes the subscription later.
		/// </summary>
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDraw {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_beforeDraw == null
					&& e_beforeDrawDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
				}

				e_beforeDraw += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_beforeDraw -= value;

				// This check runs after the removal, so the widget subscription ends only once
				// both handler lists are empty.
				if(e_beforeDraw == null
					&& e_beforeDrawDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
				}
			}
		}
		/// <summary>
		/// Shares its widget subscription with BeforeFrameDraw. The null checks before and after
		/// the change decide whether this handler is the first or the last of the pair.
		/// </summary>
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_beforeDraw == null
					&& e_beforeDrawDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
				}

				e_beforeDrawDescendents += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_beforeDrawDescendents -= value;

				if(e_beforeDraw == null
					&& e_beforeDrawDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
				}
			}
		}
		/// <summary>
		/// AfterFrameDraw and AfterFrameDrawDescendents share one subscription to the widget's
		/// AfterFrameDrawDescendents, following the same first-in, last-out rule.
		/// </summary>
		event EventHandler<EventArgs> IFrameEvents.AfterFrameDraw {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_afterDraw == null
					&& e_afterDrawDescendents == null
					&& Widget != null) {
					Widget.AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
				}

				e_afterDraw += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_afterDraw -= value;

				if(e_afterDraw == null
					&& e_afterDrawDescendents == null
					&& Widget != null) {
					Widget.AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
				}
			}
		}
		event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_afterDraw == null
					&& e_afterDrawDescendents == null
					&& Widget != null) {
					Widget.AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
				}

				e_afterDrawDescendents += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_afterDrawDescendents -= value;

				if(e_afterDraw == null
					&& e_afterDrawDescendents == null
					&& Widget != null) {
					Widget.AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
				}
			}
		}
		/// <summary>
		/// BeforeFrameInput and its descendents variant share one subscription to the widget's
		/// BeforeFrameInputDescendents.
		/// </summary>
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInput {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_beforeInput == null
					&& e_beforeInputDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
				}

				e_beforeInput += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_beforeInput -= value;

				if(e_beforeInput == null
					&& e_beforeInputDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
				}
			}
		}
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_beforeInput == null
					&& e_beforeInputDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
				}

				e_beforeInputDescendents += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_beforeInputDescendents -= value;

				if(e_beforeInput == null
					&& e_beforeInputDescendents == null
					&& Widget != null) {
					Widget.BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
				}
			}
		}
		/// <summary>
		/// AfterFrameInput and its descendents variant share one subscription to the widget's
		/// AfterFrameInputDescendents.
		/// </summary>
		event EventHandler<EventArgs> IFrameEvents.AfterFrameInput {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_afterInput == null
					&& e_afterInputDescendents == null
					&& Widget != null) {
					Widget.AfterFrameInputDescendents += OnWidgetAfterFrameInput;
				}

				e_afterInput += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_afterInput -= value;

				if(e_afterInput == null
					&& e_afterInputDescendents == null
					&& Widget != null) {
					Widget.AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
				}
			}
		}
		event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents {
			add {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(e_afterInput == null
					&& e_afterInputDescendents == null
					&& Widget != null) {
					Widget.AfterFrameInputDescendents += OnWidgetAfterFrameInput;
				}

				e_afterInputDescendents += value;
			}
			remove {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				e_afterInputDescendents -= value;

				if(e_afterInput == null
					&& e_afterInputDescendents == null
					&& Widget != null) {
					Widget.AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
				}
			}
		}

		event EventHandler<EventArgs> IWidgetStatus.SelfActivated {
			add { SelfActivated += value; }
			remove { SelfActivated -= value; }
		}
		event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated {
			add { SelfDeactivated += value; }
			remove { SelfDeactivated -= value; }
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// A null value throws and the same instance is a no-op. Otherwise the ScreenRectChanged
		/// subscription moves to the new provider and the rects are recomputed. When no provider
		/// was set before, prevScreenRect stays null and never equals the new rect, so the first
		/// assignment always recomputes.
		/// </summary>
		public IRectProvider RectProvider {
			get => p_rectProvider;
			set {
				if(value == null) {
					throw new ArgumentNullException(nameof(value));
				}

				if(!ReferenceEquals(value, p_rectProvider)) {
					Rect? prevScreenRect = null;

					if(p_rectProvider != null) {
						// This runs before p_rectProvider is replaced, so RectProvider still
						// returns the old provider here.
						WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
						prevScreenRect = p_rectProvider.ScreenRect;
					}

					p_rectProvider = value;

					WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
					Rect newScreenRect = p_rectProvider.ScreenRect;

					// A lifted comparison between Rect? and Rect; a change of provider that yields
					// the same screen rect skips the recompute.
					if(prevScreenRect != newScreenRect) {
						OnScreenRectChanged(
							p_rectProvider,
							new RectEventArgs(newScreenRect, prevScreenRect)
						);
					}
				}
			}
		}

		public int Count => _children.Count;

		/// <summary>
		/// Assigning the same reference does nothing. Any other value fully detaches the old child
		/// and attaches the new one, raising ChildRemoved and then ChildAdded.
		/// </summary>
		public TChild this[int index] {
			get => _children[index];
			set {
				if(!ReferenceEquals(value, _children[index])) {
					RemoveAt(index);
					Insert(index, value);
				}
			}
		}

		/// <summary>
		/// Any change recomputes all three derived rects through OnScreenRectChanged. The Equals
		/// guard stops redundant recomputation and event bursts.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders ClipPadding {
			get => p_clipPadding;
			set {
				if(!value.Equals(p_clipPadding)) {
					p_clipPadding = value;
					OnScreenRectChanged(null, null);
				}
			}
		}
		[Serialize(Optional = true)]
		public Borders BorderPadding {
			get => p_borderPadding;
			set {
				if(!value.Equals(p_borderPadding)) {
					p_borderPadding = value;
					OnScreenRectChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Every child's visibility depends on this flag, so a change re-evaluates all of them.
		/// </summary>
		[Serialize(Optional = true)]
		public bool CullChildren {
			get => p_cullChildren;
			set {
				if(value != p_cullChildren) {
					p_cullChildren = value;
					RefreshAllVisibility();
				}
			}
		}
		/// <summary>
		/// Toggling this sets or clears the render node's clipper straight away.
		/// </summary>
		[Serialize(Optional = true)]
		public bool ClipChildren {
			get => p_clipChildren;
			set {
				if(value != p_clipChildren) {
					p_clipChildren = value;
					RefreshClipper();
				}
			}
		}

		/// <summary>
		/// Null means no offset, so the offset client rect equals the client rect. Any change of
		/// instance moves the ValueChanged subscription and recomputes the rects once.
		/// </summary>
		public IValueProvider<Vector2D> OffsetProvider {
			get => p_offsetProvider;
			set {
				if(!ReferenceEquals(value, p_offsetProvider)) {
					if(p_offsetProvider != null) {
						WeakEventHandler.Unsubscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(OffsetProvider, "ValueChanged", OnOffsetChanged, false);
					}

					p_offsetProvider = value;

					if(p_offsetProvider != null) {
						WeakEventHandler.Subscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(OffsetProvider, "ValueChanged", OnOffsetChanged, false);
					}

					OnOffsetChanged(null, null);
				}
			}
		}

		public Rect ClipScreenRect => _clipRect.ScreenRect;
		public Rect ClientScreenRect => _clientRect.ScreenRect;
		public Rect OffsetClientScreenRect => _offsetClientRect.ScreenRect;

		//---

		bool ICollection<TChild>.IsReadOnly => false;

		/// <summary>
		/// Rendering counts as active only when the owning widget renders and this component is
		/// self active. Input activity mirrors the widget alone.
		/// </summary>
		bool IWidgetStatus.SelfActive => SelfActive;
		bool IWidgetStatus.IsInputActive => _widgetInputActive;
		bool IWidgetStatus.SelfInputActive => true;
		bool IWidgetStatus.IsRenderingActive => _widgetRenderingActive && SelfActive;
		bool IWidgetStatus.IsSelfRenderingActive => SelfActive;

		/// <summary>
		/// Children are given the offset client rect as their parent rect, not the raw provider
		/// rect.
		/// </summary>
		IRectProvider IWidgetParent.RectProvider => _offsetClientRect;
		IWidgetStatus IWidgetParent.WidgetStatus => this;
		IFrameEvents IWidgetParent.FrameEvents => this;

		/// <summary>
		/// Yields null while the component is not attached to a widget.
		/// </summary>
		IToolTipDisplay IWidgetParent.ToolTipDisplay => Widget?.GetToolTipDisplay();

		#endregion

		#region Constructors

		/// <summary>
		/// The collections are created before the null check, and all three derived rects start at
		/// Rect.Zero until the provider is assigned. The component's own SelfActivated and
		/// SelfDeactivated events are hooked so that activation changes invalidate the desired
		/// size.
		/// </summary>
		public WidgetChildren(IRectProvider rectProvider) {
			_children = new List<TChild>();
			_visibleChildren = new List<TChild>();
			_visibleChildrenCopy = new List<TChild>();
			_childInfos = new Dictionary<TChild, ChildInfo>();

			if(rectProvider == null) {
				throw new ArgumentNullException(nameof(rectProvider));
			}

			//---

			_clipRect = new SimpleRectProvider(Rect.Zero, this);
			_clientRect = new SimpleRectProvider(Rect.Zero, this);
			_offsetClientRect = new SimpleRectProvider(Rect.Zero, this);

			SelfActivated += OnSelfActiveChanged;
			SelfDeactivated += OnSelfActiveChanged;

			// A read-only view over _visibleChildren, so it reflects every later change to that
			// list.
			VisibleChildren = _visibleChildren.AsReadOnly();

			RectProvider = rectProvider;
			OnScreenRectChanged(null, null); //to force updating the clip rect
		}
		#endregion

		#region Methods - Public

		/// <summary>
		/// Copies settings only, not children or providers. Each assignment goes through its
		/// setter, so clip, visibility and rect refreshes fire as needed.
		/// </summary>
		public void CopySettingsFrom<T>(WidgetChildren<T> other) where T : class, IChildWidget {
			if(other == null) {
				throw new ArgumentNullException(nameof(other));
			}

			base.CopySettingsFrom(other);

			ClipPadding = other.ClipPadding;
			BorderPadding = other.BorderPadding;

			CullChildren = other.CullChildren;
			ClipChildren = other.ClipChildren;

			ChildrenForceParentRendering = other.ChildrenForceParentRendering;
		}

		/// <summary>
		/// Appends by inserting at Count, so all of Insert's setup and events apply.
		/// </summary>
		public void Add(TChild child) {
			Insert(Count, child);
		}
		/// <summary>
		/// Adds elements one at a time in enumeration order, so each one raises its own ChildAdded
		/// and invalidations.
		/// </summary>
		public void AddRange(IEnumerable<TChild> children) {
			if(children == null) {
				throw new ArgumentNullException(nameof(children));
			}

			foreach(TChild child in children) {
				Add(child);
			}
		}

		/// <summary>
		/// Wires a child in a fixed order: root and parent, list position, render toggle,
		/// visibility, size invalidation, event hooks, then ChildAdded. Visibility is computed
		/// before the child's events are hooked, so the child starts in the correct state without
		/// needing a callback.
		/// </summary>
		public void Insert(int index, TChild child) {
			if(child == null) {
				throw new ArgumentNullException(nameof(child));
			}

			child.SetRootRecursive(Widget?.Root);
			child.SetParent(this);

			_children.Insert(index, child);

			// Each child's render node is wrapped in its own toggle node, so culling enables or
			// disables the toggle instead of editing the render tree.
			ChildInfo info = new ChildInfo(child, new InternalNode());
			info.RenderNodeToggle.Add(child.GetRenderNode());
			_childInfos.Add(child, info);

			// The toggle goes in at the same index as the child, which keeps _renderNode aligned
			// one-for-one with _children.
			_renderNode.Insert(index, info.RenderNodeToggle);
			RefreshVisibilityOf(info);

			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();

			// These hooks are undone one-for-one in RemoveAt, and the handlers look up _childInfos
			// by sender.
			child.LocalRectChanged += OnChildRectChanged;
			child.Status.SelfActivated += OnChildActivatedOrDeactived;
			child.Status.SelfDeactivated += OnChildActivatedOrDeactived;
			child.Status.SelfRenderingActivated += OnChildRenderingActivatedOrDeactivated;
			child.Status.SelfRenderingDeactivated += OnChildRenderingActivatedOrDeactivated;
			child.HasIdentityTransformChanged += OnChildHasIdentityTransformChanged;

			//---

			ChildAdded?.Invoke(this, new ChildEventArgs<TChild>(child));
		}

		/// <summary>
		/// Returns false and changes nothing when the child is not in the list.
		/// </summary>
		public bool Remove(TChild child) {
			int index = IndexOf(child);

			if(index >= 0) {
				RemoveAt(index);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The child's events are unhooked first, so no handler runs for it while it is being
		/// detached. An out-of-range index throws from the list indexer before any state changes.
		/// </summary>
		public void RemoveAt(int index) {
			TChild child = _children[index];

			child.LocalRectChanged -= OnChildRectChanged;
			child.Status.SelfActivated -= OnChildActivatedOrDeactived;
			child.Status.SelfDeactivated -= OnChildActivatedOrDeactived;
			child.Status.SelfRenderingActivated -= OnChildRenderingActivatedOrDeactivated;
			child.Status.SelfRenderingDeactivated -= OnChildRenderingActivatedOrDeactivated;
			child.HasIdentityTransformChanged -= OnChildHasIdentityTransformChanged;

			ChildInfo info = _childInfos[child];
			// Only children currently counted as visible are in _visibleChildren, so the flag
			// avoids a pointless search.
			if(info.IsInVisibleChildrenList) {
				_visibleChildren.Remove(child);
			}

			_children.RemoveAt(index);
			_childInfos.Remove(child);
			// Removes at the same index as in _children, keeping the two lists aligned.
			_renderNode.RemoveAt(index);

			child.UnsetParent();
			child.SetRootRecursive(null);

			// Clearing the toggle drops the child's render node from the toggle.
			info.RenderNodeToggle.Clear();

			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();

			//---

			ChildRemoved?.Invoke(this, new ChildEventArgs<TChild>(child));
		}

		/// <summary>
		/// Removes from the end, so ChildRemoved fires for the last child first and no indexes
		/// shift during the loop.
		/// </summary>
		public void Clear() {
			while(Count > 0) {
				RemoveAt(Count - 1);
			}
		}

		public bool Contains(TChild child) {
			return _children.Contains(child);
		}
		public int IndexOf(TChild child) {
			return _children.IndexOf(child);
		}

		void ICollection<TChild>.CopyTo(TChild[] array, int arrayIndex) {
			_children.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// newIndex must already be a valid index, because the child is removed and then
		/// reinserted. For example, with [A, B, C], moving A to 2 removes it to leave [B, C] and
		/// then inserts it, giving [B, C, A].
		/// </summary>
		public void MoveChild(TChild child, int newIndex) {
			if(child == null) {
				throw new ArgumentNullException(nameof(child));
			}
			if(newIndex < 0 || newIndex >= Count) {
				throw new ArgumentOutOfRangeException($"{nameof(newIndex)}");
			}

			//---

			int oldIndex = IndexOf(child);

			if(oldIndex < 0) {
				throw new InvalidOperationException($"The list does not contain the specified {nameof(child)}.");
			}

			if(newIndex != oldIndex) {
				ChildInfo info = _childInfos[child];

				//children
				_children.RemoveAt(oldIndex);

				// The render node is moved in lockstep with the child list to keep indexes
				// aligned.
				_renderNode.RemoveAt(oldIndex);

				_children.Insert(newIndex, child);

				_renderNode.Insert(newIndex, info.RenderNodeToggle);

				//visible
				if(info.IsInVisibleChildrenList) {
					// The visible list must keep the same relative order as _children, so the
					// child is reinserted right after the nearest preceding visible child.
					_visibleChildren.Remove(child);
					_visibleChildren.Insert(_GetVisibilityInsertIndex(), child);
				}

				ChildOrderChanged?.Invoke(this, EventArgs.Empty);
			}

			//---

			int _GetVisibilityInsertIndex() {
				// Scans backwards from just before the new position for a child that is in the
				// visible list, and returns its visible index plus one, or 0 if none is found.
				// Example: children [B, C, A] with visible [B] after removing A, and newIndex 2. C
				// is not visible, B is at visible index 0, so A goes to index 1.
				int result = -1;

				for(int i = newIndex - 1; i >= 0; i--) {
					TChild current = _children[i];
					int index = _visibleChildren.IndexOf(current);

					if(index >= 0) {
						result = index;
						break;
					}
				}

				return result + 1;
			}
		}

		/// <summary>
		/// Moves the child to the last index, which is also the first one checked in
		/// GetWidgetsUnderPoint and OnMouseStayed. LowerToback moves it to index 0.
		/// </summary>
		public void RaiseToFront(TChild child) {
			if(child == null) {
				throw new ArgumentNullException(nameof(child));
			}

			MoveChild(child, _children.Count - 1);
		}
		/// <summary>
		/// The cast throws if the widget is not a TChild.
		/// </summary>
		void IChildRaiseable.RaiseToFront(IChildWidget child) {
			RaiseToFront((TChild)child);
		}
		public void LowerToback(TChild child) {
			if(child == null) {
				throw new ArgumentNullException(nameof(child));
			}

			MoveChild(child, 0);
		}

		/// <summary>
		/// List.Sort reorders only _children, so both derived lists are rebuilt from scratch
		/// afterwards. The parameterless overload uses TChild's default comparer.
		/// </summary>
		public void Sort() {
			_children.Sort();

			RebuildRenderList();
			RebuildVisibilityList();

			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}
		public void Sort(IComparer<TChild> comparer) {
			if(comparer == null) {
				throw new ArgumentNullException(nameof(comparer));
			}

			_children.Sort(comparer);

			RebuildRenderList();
			RebuildVisibilityList();

			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Only the given range is sorted, but the render and visible lists are still rebuilt in
		/// full.
		/// </summary>
		public void Sort(int index, int count, IComparer<TChild> comparer) {
			if(comparer == null) {
				throw new ArgumentNullException(nameof(comparer));
			}

			_children.Sort(index, count, comparer);

			RebuildRenderList();
			RebuildVisibilityList();

			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}
		public void Sort(Comparison<TChild> comparison) {
			if(comparison == null) {
				throw new ArgumentNullException(nameof(comparison));
			}

			_children.Sort(comparison);

			RebuildRenderList();
			RebuildVisibilityList();

			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Any previous binder is disposed first, so only one binder at a time drives this
		/// collection. The static-list overload below follows the same rule.
		/// </summary>
		public DataBinder<TChild, TData> BindToData<TData>(
			IDataSource<TData> dataSource,
			DataBinder<TChild, TData>.WidgetCreator widgetCreator,
			DataBinder<TChild, TData>.WidgetUpdater widgetUpdater = null
		) {
			_dataBinder?.Dispose();

			//---

			DataBinder<TChild, TData> result = new DataBinder<TChild, TData>(this, dataSource, widgetCreator, widgetUpdater);
			_dataBinder = result;

			//---

			return result;
		}
		public DataBinder<TChild, TData> BindToData<TData>(
			IList<TData> staticList,
			DataBinder<TChild, TData>.WidgetCreator widgetCreator,
			DataBinder<TChild, TData>.WidgetUpdater widgetUpdater = null
		 ) {
			_dataBinder?.Dispose();

			//---

			DataBinder<TChild, TData> result = new DataBinder<TChild, TData>(this, staticList, widgetCreator, widgetUpdater);
			_dataBinder = result;

			//---

			return result;
		}

		#endregion

		#region Methods - Public - Implementations

		/// <summary>
		/// Enumerates _children directly, so adding or removing children during enumeration makes
		/// the list enumerator throw.
		/// </summary>
		public IEnumerator<TChild> GetEnumerator() {
			return _children.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		//

		bool IWidgetParent.SuppressChildAutoWidth(Widget widget) {
			// Both explicit methods forward to virtual hooks that subclasses can override per
			// child.
			return SuppressChildAutoWidth(widget);
		}
		bool IWidgetParent.SuppressChildAutoHeight(Widget widget) {
			return SuppressChildAutoHeight(widget);
		}

		//

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
			this.WriteTo(writer, progressTracker);
		}

		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) {
			this.ReadContentFrom(reader, progressTracker);
		}

		//

		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged {
			add => e_desiredScreenWidthPotentiallyChanged += value;
			remove => e_desiredScreenWidthPotentiallyChanged -= value;
		}
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged {
			add => e_desiredScreenHeightPotentiallyChanged += value;
			remove => e_desiredScreenHeightPotentiallyChanged -= value;
		}

		//
		
		float IDesiredSizeProvider.DesiredScreenWidth {
			// Reading either dimension triggers a lazy recompute when it is dirty, which refreshes
			// both dimensions at once.
			get {
				RefreshDesiredWidth();
				return _desiredSize.X;
			}
		}
		float IDesiredSizeProvider.DesiredScreenHeight {
			get {
				RefreshDesiredHeight();
				return _desiredSize.Y;
			}
		}

		//

		event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged {
			add => e_contentsBoundsPotentiallyChanged += value;
			remove => e_contentsBoundsPotentiallyChanged -= value;
		}

		/// <summary>
		/// Recomputed lazily only after an invalidation.
		/// </summary>
		Rect IContentsBoundsProvider.ContentsBounds {
			get {
				RefreshContentsBounds();
				return _contentsBounds;
			}
		}

		#endregion

		#region Methods - Overridden

		/// <summary>
		/// Progress is split into two equal steps: the reflectively serialized properties, then the
		/// children written under "Widgets" as an IList&lt;TChild&gt;.
		/// </summary>
		protected virtual void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
			using(ProgressTracker basicTracker = progressTracker?.BeginSubOperation(2.0f, null, 1.0f)) {
				writer.ReflectiveWrite(this, progressTracker);
				progressTracker?.IncreaseProgress(1.0f);

				writer.WriteToPath("Widgets", this, typeof(IList<TChild>), WriteFlags.None);
				progressTracker?.IncreaseProgress(1.0f);
			}
		}
		/// <summary>
		/// The "Widgets" entry is optional, but progress still advances when it is missing, so the
		/// two steps always complete.
		/// </summary>
		protected virtual void ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) {
			using(ProgressTracker basicTracker = progressTracker?.BeginSubOperation(2.0f, null, 1.0f)) {
				reader.ReflectiveRead(this, false, progressTracker);
				progressTracker?.IncreaseProgress(1.0f);

				if(reader.HasValueAt("Widgets")) {
					reader.ReadContentFromPath("Widgets", this, typeof(IList<TChild>), ReadFlags.None);
				}
				progressTracker?.IncreaseProgress(1.0f);
			}
		}

		//

		protected internal override bool ShouldForceWidgetRenderingWhenInactive() {
			// Returns true only when ChildrenForceParentRendering is set and at least one child
			// asks for forced rendering. Otherwise it returns false.
			if(!ChildrenForceParentRendering) {
				return false;
			}

			foreach(TChild child in _children) {
				if(child.ShouldForceWidgetRenderingWhenInactive(false)) {
					return true;
				}
			}

			//

			return false;
		}

		/// <summary>
		/// Children that are not Widget instances are skipped.
		/// </summary>
		protected internal override IEnumerable<Widget> GetChainedWidgets() {
			foreach(TChild child in this) {
				if(child is Widget childWidget) {
					yield return childWidget;
				}
			}
		}
		/// <summary>
		/// Walks children from last to first, so front-most children come first. With
		/// frontOccludesBack, the search stops after the first active child whose screen rect
		/// contains the point, hiding the children behind it.
		/// </summary>
		protected internal override IEnumerable<Widget> GetWidgetsUnderPoint(
			Vector2D uiPoint,
			bool inputActiveOnly = false,
			bool frontOccludesBack = false,
			Predicate<Widget> condition = null
		) {
			for(int i = Count - 1; i >= 0; i--) {
				if(this[i] is Widget child) {
					foreach(Widget widget in child.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition)) {
						yield return widget;
					}

					if(frontOccludesBack && child.IsActive && child.ScreenRect.Contains(uiPoint)) {
						break;
					}
				}
			}
		}

		protected virtual bool SuppressChildAutoWidth(Widget widget) => false;
		protected virtual bool SuppressChildAutoHeight(Widget widget) => false;

		/// <summary>
		/// Relies on every child in _children having an entry in _childInfos, which Insert and
		/// RemoveAt maintain.
		/// </summary>
		private void RebuildRenderList() {
			_renderNode.Clear();

			for(int i = 0; i < _children.Count; i++) {
				ChildInfo info = _childInfos[_children[i]];
				_renderNode.Add(info.RenderNodeToggle);
			}
		}
		/// <summary>
		/// Uses each child's stored visibility flag rather than re-evaluating it, and only restores
		/// the order.
		/// </summary>
		private void RebuildVisibilityList() {
			_visibleChildren.Clear();

			for(int i = 0; i < _children.Count; i++) {
				TChild child = _children[i];
				ChildInfo info = _childInfos[child];

				if(info.IsInVisibleChildrenList) {
					_visibleChildren.Add(child);
				}
			}
		}
		private void RefreshAllVisibility() {
			foreach(ChildInfo child in _childInfos.Values) {
				RefreshVisibilityOf(child);
			}
		}
		/// <summary>
		/// A child is visible when it is self-rendering active and either culling is off, its
		/// transform is not identity, or its screen rect intersects the clip rect. So culling only
		/// ever hides children with an identity transform.
		/// </summary>
		private void RefreshVisibilityOf(ChildInfo info) {
			bool visible
				= info.Child.Status.IsSelfRenderingActive
				&& (
					!CullChildren
					|| !info.Child.HasIdentityTransform
					|| _clipRect.ScreenRect.IntersectsWith(info.Child.ScreenRect)
				);

			info.RenderNodeToggle.IsEnabled = visible;

			//

			if(visible != info.IsInVisibleChildrenList) {
				// Finds the insert position by walking _children alongside _visibleChildren.
				// Example: children [A, B, C, D] with visible [A, D], making C visible. A matches
				// visible[0] and the index becomes 1. B does not match D. C is the target, so it
				// is inserted at 1, giving [A, C, D].
				if(visible) {
					int index = 0;

					for(int i = 0; i < _children.Count; i++) {
						TChild child = _children[i];

						if(ReferenceEquals(child, info.Child)
							|| index >= _visibleChildren.Count) {
							_visibleChildren.Insert(index, info.Child);
							break;
						}
						else if(ReferenceEquals(child, _visibleChildren[index])) {
							index++;
						}
					}
				}
				else {
					_visibleChildren.Remove(info.Child);
					// A hidden child is told the mouse left, so it does not keep a stale hover
					// state.
					info.Child.OnMouseLeftParent();
				}

				info.IsInVisibleChildrenList = visible;
			}
		}

		/// <summary>
		/// The clipper holds a copy of the clip rect taken now, so this has to run again after
		/// every rect change, which OnScreenRectChanged does.
		/// </summary>
		private void RefreshClipper() {
			if(ClipChildren) {
				_renderNode.Clipper = _clipRect.ScreenRect;
			}
			else {
				_renderNode.Clipper = null;
			}
		}

		//---

		protected virtual void InvalidateDesiredWidth() {
			// Raises its event on every call, unlike InvalidateContentsBounds, which raises only
			// on the first invalidation.
			_needsRefreshDesiredWidth = true;
			e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}
		protected virtual void InvalidateDesiredHeight() {
			_needsRefreshDesiredHeight = true;
			e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		//

		protected virtual void InvalidateContentsBounds() {
			// The event fires only on the change from clean to dirty. Repeated invalidations
			// before the next read stay silent.
			if(!_needsRefreshContentsBounds) {
				_needsRefreshContentsBounds = true;
				e_contentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		//

		private void RefreshDesiredWidth() {
			// Computes width and height together and clears both flags, so a following height read
			// is served from the cache. An inactive component reports a zero size.
			if(_needsRefreshDesiredWidth) {
				_desiredSize = SelfActive
					? CalculateDesiredSizes()
					: Vector2D.Zero;

				_needsRefreshDesiredWidth = false;
				_needsRefreshDesiredHeight = false;
			}
		}
		private void RefreshDesiredHeight() {
			if(_needsRefreshDesiredHeight) {
				_desiredSize = SelfActive
					? CalculateDesiredSizes()
					: Vector2D.Zero;

				_needsRefreshDesiredHeight = false;
				_needsRefreshDesiredWidth = false;
			}
		}

		/// <summary>
		/// The bounding box starts as a zero-size rect at the origin, so the origin is always part
		/// of the measured area. Both paddings are then added on each side. For example, a clip
		/// padding of 2 left and 2 right plus a border padding of 1 on each side adds 6 to the
		/// width.
		/// </summary>
		protected virtual Vector2D CalculateDesiredSizes() {
			Rect localChildrenBoundingBox = new Rect(Vector2D.Zero, Vector2D.Zero);

			foreach(TChild child in this) {
				if(!child.Status.SelfActive) {
					continue;
				}

				Rect? childRect = GetChildDesiredRect(child);
				if(childRect == null) {
					continue;
				}

				localChildrenBoundingBox = Rect.BoundRects(localChildrenBoundingBox, childRect.Value);
			}

			return new Vector2D(
				localChildrenBoundingBox.Width + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right,
				localChildrenBoundingBox.Height + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom
			);
		}
		/// <summary>
		/// Returns null for children that opt out of parent auto-size. For auto-sized axes, the
		/// size is replaced while the anchor point stays fixed. Example: X 100, Width 50, anchor
		/// 0.5 gives an anchor at 125; a desired width of 80 then gives X = 125 - 40 = 85 and Width
		/// 80.
		/// </summary>
		protected static Rect? GetChildDesiredRect(TChild child) {
			Rect childRect = child.LocalRect;

			if(child is Widget childWidget) {
				if(childWidget.AutoSize.IgnoreForParentAutoSize) {
					return null;
				}

				if(childWidget.AutoSize.AutoWidthMode != AutoWidthMode.None) {
					float width = childWidget.AutoSize.DesiredScreenWidth;

					float anchorX = childRect.X + (childRect.Width * childWidget.AutoSize.Anchor.X);

					childRect.X = anchorX - (width * childWidget.AutoSize.Anchor.X);
					childRect.Width = width;
				}
				if(childWidget.AutoSize.AutoHeightMode != AutoHeightMode.None) {
					float height = childWidget.AutoSize.DesiredScreenHeight;

					float anchorY = childRect.Y + (childRect.Height * childWidget.AutoSize.Anchor.Y);

					childRect.Y = anchorY - (height * childWidget.AutoSize.Anchor.Y);
					childRect.Height = height;
				}
			}

			return childRect;
		}

		//

		private void RefreshContentsBounds() {
			if(_needsRefreshContentsBounds) {
				_contentsBounds = CalculateContentsBounds();
				_needsRefreshContentsBounds = false;
			}
		}
		/// <summary>
		/// Unlike the desired size, this does not include the origin and uses raw local rects
		/// without any auto-size adjustment. With no active children it returns Rect.Zero.
		/// </summary>
		protected virtual Rect CalculateContentsBounds() {
			Rect? result = null;

			foreach(TChild child in this) {
				if(child.Status.SelfActive) {
					if(result == null) {
						result = child.LocalRect;
					}
					else {
						result = Rect.BoundRects(result.Value, child.LocalRect);
					}
				}
			}

			return result ?? Rect.Zero;
		}

		//

		protected internal override bool OnMouseEntered() {
			// Entering is handled exactly like staying.
			return OnMouseStayed();
		}

		protected internal override bool OnMouseStayed() {
			if(ClipScreenRect.Contains(Root.UIMouseLocation)) {
				IsMouseOver = true;

				bool result = false;

				//Child OnMouseStayed methods may trigger child position changes during their own updating, 
				//which would iterate over the underlying collection, causing crashes without this flag.
				_isProcessingMouseStayed = true;

				//Copy the visible children before iterating over them because the underlying 
				//collection (_visibleChildren) may be changed during the iteration by find-
				//dependent code.
				_visibleChildrenCopy.AddRange(_visibleChildren);

				// Goes from front (last) to back, passing whether any earlier child already
				// handled the mouse. The call comes before the OR, so every child is always
				// notified.
				for(int i = _visibleChildrenCopy.Count - 1; i >= 0; i--) {
					result = _visibleChildrenCopy[i].OnMouseInParent(result) || result;
				}

				_visibleChildrenCopy.Clear();

				//process any queued state changes
				_isProcessingMouseStayed = false;

				if(_hasQueuedMouseLeft) {
					ProcessMouseLeft();
					_hasQueuedMouseLeft = false;
				}

				//

				return result;
			}
			else {
				// A mouse outside the clip rect counts as having left, even while it is still
				// within the widget's outer rect.
				OnMouseLeft();
				return false;
			}
		}

		/// <summary>
		/// A leave that arrives while OnMouseStayed is iterating is deferred by setting a flag. It
		/// is replayed once that iteration finishes.
		/// </summary>
		protected internal override void OnMouseLeft() {
			if(IsMouseOver) {
				if(_isProcessingMouseStayed) {
					// Child OnMouseStayed handlers may trigger events and other events which change state.
					_hasQueuedMouseLeft = true;
					return;
				}

				ProcessMouseLeft();
			}
		}
		private void ProcessMouseLeft() {
			IsMouseOver = false;

			//Copy the visible children before iterating over them because the underlying 
			//collection (_visibleChildren) may be changed during the iteration by find-
			//dependent code.
			_visibleChildrenCopy.AddRange(_visibleChildren);

			// Every visible child is notified, in order from first to last.
			for(int i = 0; i < _visibleChildrenCopy.Count; i++) {
				_visibleChildrenCopy[i].OnMouseLeftParent();
			}

			_visibleChildrenCopy.Clear();
		}

		//

		protected internal override void OnUIScaleChanged(float newScale) {
			// Passes the new UI scale to every child, including inactive ones.
			foreach(TChild child in this) {
				child.OnUIScaleChanged(newScale);
			}
		}

		//

		protected override void OnComponentAttached(Widget widget) {
			// Frame-event handlers added before attachment could not hook the widget, because
			// Widget was null. So the shared subscriptions are taken here for each group that
			// already has handlers.
			if(e_beforeDraw != null || e_beforeDrawDescendents != null) {
				Widget.BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
			}

			if(e_afterDraw != null || e_afterDrawDescendents != null) {
				Widget.AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
			}

			if(e_beforeInput != null || e_beforeInputDescendents != null) {
				Widget.BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
			}

			if(e_afterInput != null || e_afterInputDescendents != null) {
				Widget.AfterFrameInputDescendents += OnWidgetAfterFrameInput;
			}

			Widget.RenderingActivated += OnWidgetRenderingActivated;
			Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;

			// The cached widget state is synced on attach, and the activation events are raised so
			// listeners start from the right state.
			_widgetRenderingActive = Widget.IsRenderingActive;

			if(_widgetRenderingActive && SelfActive) {
				e_renderingActivated?.Invoke(this, EventArgs.Empty);
			}

			Widget.InputActivated += OnWidgetInputActivated;
			Widget.InputDeactivated += OnWidgetInputDeactivated;

			_widgetInputActive = Widget.IsInputActive;

			if(_widgetInputActive) {
				e_inputActivated?.Invoke(this, EventArgs.Empty);
			}

			// Children inherit the root of the new widget, and RootChanged keeps it in sync
			// afterwards.
			foreach(TChild child in this) {
				child.SetRootRecursive(widget.Root);
			}

			widget.RootChanged += OnRootChanged;
		}
		protected override void OnComponentDetaching(Widget widget) {
			// Mirrors OnComponentAttached: it drops the shared subscriptions that are held and
			// raises deactivation for any state that was active.
			if(e_beforeDraw != null || e_beforeDrawDescendents != null) {
				Widget.BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			}

			if(e_afterDraw != null || e_afterDrawDescendents != null) {
				Widget.AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			}

			if(e_beforeInput != null || e_beforeInputDescendents != null) {
				Widget.BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			}

			if(e_afterInput != null || e_afterInputDescendents != null) {
				Widget.AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			}

			Widget.InputActivated -= OnWidgetInputActivated;
			Widget.InputDeactivated -= OnWidgetInputDeactivated;

			if(_widgetInputActive) {
				_widgetInputActive = false;
				e_inputDeactivated?.Invoke(this, EventArgs.Empty);
			}

			Widget.RenderingActivated -= OnWidgetRenderingActivated;
			Widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;

			if(_widgetRenderingActive) {
				_widgetRenderingActive = false;

				if(SelfActive) {
					e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
				}
			}

			widget.RootChanged -= OnRootChanged;

			// Detached children lose their root but stay in the collection.
			foreach(TChild child in this) {
				child.SetRootRecursive(null);
			}
		}

		#endregion

		#region Methods - Event Handlers

		/// <summary>
		/// Self activity decides whether the desired size is computed or zero, so both dimensions
		/// are invalidated.
		/// </summary>
		private void OnSelfActiveChanged(object sender, EventArgs e) {
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
		}
		/// <summary>
		/// Pushes the widget's new root down to every child subtree.
		/// </summary>
		private void OnRootChanged(object sender, EventArgs e) {
			foreach(TChild child in this) {
				child.SetRootRecursive(Widget.Root);
			}
		}

		//

		private void OnOffsetChanged(object sender, ValueChangedEventArgs<Vector2D> e) {
			// An offset change only moves the offset client rect, but the whole rect chain is
			// recomputed.
			OnScreenRectChanged(null, null);
		}
		/// <summary>
		/// Both arguments may be null, because setters and the constructor call this directly. The
		/// chain is: provider rect shrunk by ClipPadding gives the clip rect, further shrunk by
		/// BorderPadding gives the client rect, and then moved by the offset gives the offset
		/// client rect.
		/// </summary>
		private void OnScreenRectChanged(object sender, RectEventArgs e) {
			// Refresh visibility after all provider changees.
			_suppressChildRectChanged = true;

			// While the three rects are set, any LocalRectChanged raised by children is ignored.
			// The single RefreshAllVisibility below then covers every child.
			Rect clipRect = ClipPadding.ShrinkRect(RectProvider.ScreenRect);
			_clipRect.ScreenRect = clipRect;

			clipRect = BorderPadding.ShrinkRect(clipRect);
			_clientRect.ScreenRect = clipRect;

			if(OffsetProvider != null) {
				clipRect.Location += OffsetProvider.Value;
			}
			_offsetClientRect.ScreenRect = clipRect;

			_suppressChildRectChanged = false;

			// Visibility and the clipper both read the new clip rect, so they must run after it is
			// stored.
			RefreshAllVisibility();
			RefreshClipper();

			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();
		}

		/// <summary>
		/// The sender is cast to TChild to look up its info. Only this child's visibility is
		/// re-evaluated, but the size and bounds caches are invalidated.
		/// </summary>
		private void OnChildRectChanged(object sender, RectEventArgs e) {
			if(!_suppressChildRectChanged) {
				ChildInfo child = _childInfos[(TChild)sender];
				RefreshVisibilityOf(child);

				InvalidateDesiredWidth();
				InvalidateDesiredHeight();
				InvalidateContentsBounds();
			}
		}
		/// <summary>
		/// Activation affects size and bounds. Visibility follows self-rendering status, which has
		/// its own handler.
		/// </summary>
		private void OnChildActivatedOrDeactived(object sender, EventArgs e) {
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();
		}
		private void OnChildRenderingActivatedOrDeactivated(object sender, EventArgs e) {
			// Self-rendering status feeds into visibility, so only this child is re-evaluated.
			ChildInfo info = _childInfos[(TChild)sender];
			RefreshVisibilityOf(info);
		}
		private void OnChildHasIdentityTransformChanged(object sender, EventArgs e) {
			// The identity-transform flag decides whether culling applies to this child.
			ChildInfo info = _childInfos[(TChild)sender];
			RefreshVisibilityOf(info);
		}

		//

		private void OnWidgetInputActivated(object sender, EventArgs e) {
			// Duplicate notifications are ignored, so the input events fire only on real
			// transitions.
			if(!_widgetInputActive) {
				_widgetInputActive = true;

				e_inputActivated?.Invoke(this, EventArgs.Empty);
			}
		}
		private void OnWidgetInputDeactivated(object sender, EventArgs e) {
			if(_widgetInputActive) {
				_widgetInputActive = false;

				e_inputDeactivated?.Invoke(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// The combined rendering state also requires self activity. While the component is
		/// inactive, the flag is updated silently.
		/// </summary>
		private void OnWidgetRenderingActivated(object sender, EventArgs e) {
			if(!_widgetRenderingActive) {
				_widgetRenderingActive = true;

				if(SelfActive) {
					e_renderingActivated?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		private void OnWidgetRenderingDeactivated(object sender, EventArgs e) {
			if(_widgetRenderingActive) {
				_widgetRenderingActive = false;

				if(SelfActive) {
					e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		//

		private void OnWidgetBeforeFrameDraw(object sender, EventArgs e) {
			// Each forwarder raises the plain event first, then the descendents variant, with this
			// component as the sender.
			e_beforeDraw?.Invoke(this, EventArgs.Empty);
			e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);
		}
		private void OnWidgetAfterFrameDraw(object sender, EventArgs e) {
			e_afterDraw?.Invoke(this, EventArgs.Empty);
			e_afterDrawDescendents?.Invoke(this, EventArgs.Empty);
		}
		private void OnWidgetBeforeFrameInput(object sender, EventArgs e) {
			e_beforeInput?.Invoke(this, EventArgs.Empty);
			e_beforeInputDescendents?.Invoke(this, EventArgs.Empty);
		}
		private void OnWidgetAfterFrameInput(object sender, EventArgs e) {
			e_afterInput?.Invoke(this, EventArgs.Empty);
			e_afterInputDescendents?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Nested Types

		private partial class ChildInfo {
			/// <summary>
			/// Pairs a child with its render toggle node. Its visibility flag mirrors whether the
			/// child is in _visibleChildren.
			/// </summary>
			public ChildInfo(TChild child, InternalNode renderNodeToggle) {
				Child = child;
				RenderNodeToggle = renderNodeToggle;
			}
		}

		#endregion
	}
}
