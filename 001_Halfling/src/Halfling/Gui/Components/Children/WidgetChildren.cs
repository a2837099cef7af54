using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Ids;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Gui.Components.Children;

/// <summary>
/// A collection of children widgets that has additional functionality (such as culling) for rendering.
/// </summary>
/// <typeparam name="TChild">The type of child to be stored by this list.</typeparam>
[ReflectiveSerialization(Explicit = true)]
public partial class WidgetChildren<TChild> : WidgetComponent, IList<TChild>, IWidgetParent, IGenericSerializable, IGenericContentDeserializable where TChild : class, IChildWidget
{
	#region Declarations
		
		private partial class ChildInfo
		{
			public ChildInfo(TChild child, InternalNode renderNodeToggle)
			{
				Child = child;
				RenderNodeToggle = renderNodeToggle;
			}
		}

		private readonly List<TChild> _children = new List<TChild>();
		private readonly List<TChild> _visibleChildren = new List<TChild>();
		private readonly List<TChild> _visibleChildrenCopy = new List<TChild>();
		private readonly Dictionary<TChild, ChildInfo> _childInfos = new Dictionary<TChild, ChildInfo>();

		/// <summary>
		/// Occurs after a new child is added to the list.
		/// </summary>
		public event EventHandler<ChildEventArgs<TChild>> ChildAdded;

		/// <summary>
		/// Occurs after a child is removed from the list.
		/// </summary>
		public event EventHandler<ChildEventArgs<TChild>> ChildRemoved;

		/// <summary>
		/// Occurs when the order of the children is changed.
		/// </summary>
		public event EventHandler<EventArgs> ChildOrderChanged;

		/// <summary>
		/// Occurs when the screen rect of the scissor rect has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> ClipScreenRectChanged
		{
			add { _clipRect.ScreenRectChanged += value; }
			remove { _clipRect.ScreenRectChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect location of the scissor rect has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> ClipScreenRectLocationChanged
		{
			add { _clipRect.ScreenRectLocationChanged += value; }
			remove { _clipRect.ScreenRectLocationChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect size of the scissor rect has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> ClipScreenRectSizeChanged
		{
			add { _clipRect.ScreenRectSizeChanged += value; }
			remove { _clipRect.ScreenRectSizeChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect of the client region has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> ClientScreenRectChanged
		{
			add { _clientRect.ScreenRectChanged += value; }
			remove { _clientRect.ScreenRectChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect location of the client region has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> ClientScreenRectLocationChanged
		{
			add { _clientRect.ScreenRectLocationChanged += value; }
			remove { _clientRect.ScreenRectLocationChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect size of the client region has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> ClientScreenRectSizeChanged
		{
			add { _clientRect.ScreenRectSizeChanged += value; }
			remove { _clientRect.ScreenRectSizeChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect of the offset client region has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> OffsetClientScreenRectChanged
		{
			add { _offsetClientRect.ScreenRectChanged += value; }
			remove { _offsetClientRect.ScreenRectChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect location of the offset client region has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> OffsetClientScreenRectLocationChanged
		{
			add { _offsetClientRect.ScreenRectLocationChanged += value; }
			remove { _offsetClientRect.ScreenRectLocationChanged -= value; }
		}

		/// <summary>
		/// Occurs when the screen rect size of the offset client region has changed.
		/// </summary>
		public event EventHandler<RectEventArgs> OffsetClientScreenRectSizeChanged
		{
			add { _offsetClientRect.ScreenRectSizeChanged += value; }
			remove { _offsetClientRect.ScreenRectSizeChanged -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.InputActivated
		{
			add { e_inputActivated += value; }
			remove { e_inputActivated -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.InputDeactivated
		{
			add { e_inputDeactivated += value; }
			remove { e_inputDeactivated -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.SelfInputActivated { add { } remove { } }
		event EventHandler<EventArgs> IWidgetStatus.SelfInputDeactivated { add { } remove { } }

		event EventHandler<EventArgs> IWidgetStatus.RenderingActivated
		{
			add { e_renderingActivated += value; }
			remove { e_renderingActivated -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated
		{
			add { e_renderingDeactivated += value; }
			remove { e_renderingDeactivated -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated
		{
			add { Activated += value; }
			remove { Activated -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated
		{
			add { Deactivated += value; }
			remove { Deactivated -= value; }
		}

		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDraw
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
				e_beforeDraw += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_beforeDraw -= value;
				if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
				e_beforeDrawDescendents += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_beforeDrawDescendents -= value;
				if (e_beforeDraw == null && e_beforeDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.AfterFrameDraw
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
				e_afterDraw += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_afterDraw -= value;
				if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
				e_afterDrawDescendents += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_afterDrawDescendents -= value;
				if (e_afterDraw == null && e_afterDrawDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInput
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
				e_beforeInput += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_beforeInput -= value;
				if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
				e_beforeInputDescendents += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_beforeInputDescendents -= value;
				if (e_beforeInput == null && e_beforeInputDescendents == null && Widget != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.AfterFrameInput
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;
				e_afterInput += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_afterInput -= value;
				if (e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			}
		}

		event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
		{
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;
				e_afterInputDescendents += value;
			}
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				e_afterInputDescendents -= value;
				if (e_afterInput == null && e_afterInputDescendents == null && Widget != null) ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			}
		}

		event EventHandler<EventArgs> IWidgetStatus.SelfActivated
		{
			add { SelfActivated += value; }
			remove { SelfActivated -= value; }
		}

		event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated
		{
			add { SelfDeactivated += value; }
			remove { SelfDeactivated -= value; }
		}

		#endregion
		#region Properties

		/// <summary>
		/// The rect provider used to determine the location and dimensions of this clipper.
		/// </summary>
		public IRectProvider RectProvider
		{
			get => p_rectProvider;
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (value == p_rectProvider) return;
				Rect? oldRect = null;
				if (p_rectProvider != null)
				{
					WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectChanged);
					oldRect = p_rectProvider.ScreenRect;
				}

				p_rectProvider = value;

				WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectChanged);
				Rect newRect = p_rectProvider.ScreenRect;
				if (!oldRect.Equals(newRect))
					OnScreenRectChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
			}
		}

		/// <summary>
		/// The number of items in the list.
		/// </summary>
		public int Count => _children.Count;

		/// <summary>
		/// The child at the specified index.
		/// </summary>
		/// <param name="index">The zero based index.</param>
		/// <returns>The child.</returns>
		public TChild this[int index]
		{
			get => _children[index];
			set
			{
				if (value == _children[index]) return;
				RemoveAt(index);
				Insert(index, value);
			}
		}

		/// <summary>
		/// Adds padding to geometry that will be used for clipping.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders ClipPadding
		{
			get => p_clipPadding;
			set
			{
				if (!value.Equals(p_clipPadding))
				{
					p_clipPadding = value;
					OnScreenRectChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Adds padding to geometry that is used for all children.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders BorderPadding
		{
			get => p_borderPadding;
			set
			{
				if (!value.Equals(p_borderPadding))
				{
					p_borderPadding = value;
					OnScreenRectChanged(null, null);
				}
			}
		}

		/// <summary>
		/// True if this list will hide children that are not intersecting the cull rect when rendering.
		/// </summary>
		[Serialize(Optional = true)]
		public bool CullChildren
		{
			get => p_cullChildren;
			set
			{
				if (value != p_cullChildren)
				{
					p_cullChildren = value;
					RefreshAllVisibility();
				}
			}
		}

		/// <summary>
		/// True if this list will set a renderer scissor rect when rendering, such that only content within the bounds of the
		/// clip rect will be rendered.
		/// </summary>
		[Serialize(Optional = true)]
		public bool ClipChildren
		{
			get => p_clipChildren;
			set
			{
				if (value != p_clipChildren)
				{
					p_clipChildren = value;
					RefreshClipper();
				}
			}
		}

		/// <summary>
		/// The offset provider used to determine the offset we will tranform our children by.
		/// </summary>
		public IValueProvider<Vector2D> OffsetProvider
		{
			get => p_offsetProvider;
			set
			{
				if (value == p_offsetProvider) return;
				if (p_offsetProvider != null) WeakEventHandler.Unsubscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(OffsetProvider, nameof(IValueProvider<Vector2D>.ValueChanged), OnOffsetChanged);
				p_offsetProvider = value;
				if (p_offsetProvider != null) WeakEventHandler.Subscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(OffsetProvider, nameof(IValueProvider<Vector2D>.ValueChanged), OnOffsetChanged);
				OnOffsetChanged(null, null);
			}
		}

		/// <summary>
		/// The cull rectangle in screen coordinates.
		/// </summary>
		public Rect ClipScreenRect => _clipRect.ScreenRect;

		/// <summary>
		/// The client rectangle in screen coordinates.
		/// </summary>
		public Rect ClientScreenRect => _clientRect.ScreenRect;

		/// <summary>
		/// The client rectangle in screen coordinates with the added offset.
		/// </summary>
		public Rect OffsetClientScreenRect => _offsetClientRect.ScreenRect;

		bool ICollection<TChild>.IsReadOnly => false;
		bool IWidgetStatus.SelfActive => SelfActive;
		bool IWidgetStatus.IsInputActive => _widgetInputActive;
		bool IWidgetStatus.SelfInputActive => true;
		bool IWidgetStatus.IsRenderingActive => _widgetRenderingActive && SelfActive;
		bool IWidgetStatus.IsSelfRenderingActive => SelfActive;
		IRectProvider IWidgetParent.RectProvider => _offsetClientRect;
		IWidgetStatus IWidgetParent.WidgetStatus => this;
		IFrameEvents IWidgetParent.FrameEvents => this;
		IToolTipDisplay IWidgetParent.ToolTipDisplay => Widget?.GetToolTipDisplay();

		#endregion
		#region Constructors

		/// <summary>
		/// Creates a new widget children list.
		/// </summary>
		/// <param name="rectProvider">The rect provider used to determine the location and dimensions of this element.</param>
		public WidgetChildren(IRectProvider rectProvider)
		{
			if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));
			_clipRect = new SimpleRectProvider(Rect.Zero, this);
			_clientRect = new SimpleRectProvider(Rect.Zero, this);
			_offsetClientRect = new SimpleRectProvider(Rect.Zero, this);
			SelfActivated += OnSelfActiveChanged;
			SelfDeactivated += OnSelfActiveChanged;
			VisibleChildren = _visibleChildren.AsReadOnly();
			RectProvider = rectProvider;
			OnScreenRectChanged(null, null);
		}

		/// <summary>
		/// Copies settings from another WidgetChildren.
		/// This ensures that most of the settings on the children match up.
		/// </summary>
		/// <param name="other">The other widget children to copy settings from.</param>
		public void CopySettingsFrom<T>(WidgetChildren<T> other) where T : class, IChildWidget
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
			base.CopySettingsFrom(other);
			ClipPadding = other.ClipPadding;
			BorderPadding = other.BorderPadding;
			CullChildren = other.CullChildren;
			ClipChildren = other.ClipChildren;
			ChildrenForceParentRendering = other.ChildrenForceParentRendering;
		}

		#endregion
		#region Members

		#region Child Collection

		/// <summary>
		/// Adds a new child to this list.
		/// </summary>
		/// <param name="child">The child to be added.</param>
		public void Add(TChild child)
		{
			Insert(Count, child);
		}

		/// <summary>
		/// Adds a sequence of children to this list.
		/// </summary>
		/// <param name="children">The children to be added.</param>
		public void AddRange(IEnumerable<TChild> children)
		{
			if (children == null) throw new ArgumentNullException(nameof(children));
			foreach (TChild c in children)
				Add(c);
		}

		/// <summary>
		/// Inserts a child into the specified index.
		/// </summary>
		/// <param name="index">The zero based index.</param>
		/// <param name="child">The child to be inserted.</param>
		public void Insert(int index, TChild child)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			child.SetRootRecursive(Widget?.Root);
			child.SetParent(this);
			_children.Insert(index, child);
			ChildInfo info = new ChildInfo(child, new InternalNode());
			info.RenderNodeToggle.Add(child.GetRenderNode());
			_childInfos.Add(child, info);
			_renderNode.Insert(index, info.RenderNodeToggle);
			RefreshVisibilityOf(info);
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();
			child.LocalRectChanged += OnChildRectChanged;
			child.Status.SelfActivated += OnChildActivatedOrDeactived;
			child.Status.SelfDeactivated += OnChildActivatedOrDeactived;
			child.Status.SelfRenderingActivated += OnChildRenderingActivatedOrDeactivated;
			child.Status.SelfRenderingDeactivated += OnChildRenderingActivatedOrDeactivated;
			child.HasIdentityTransformChanged += OnChildHasIdentityTransformChanged;
			ChildAdded?.Invoke(this, new ChildEventArgs<TChild>(child));
		}

		/// <summary>
		/// Attempts to remove a child from this collection.
		/// </summary>
		/// <param name="child">The child to be removed.</param>
		/// <returns>True if the element was successfully removed from this list.</returns>
		public bool Remove(TChild child)
		{
			int index = IndexOf(child);
			if (index >= 0)
			{
				RemoveAt(index);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the element at the specified index.
		/// </summary>
		/// <param name="index">The zero based index.</param>
		public void RemoveAt(int index)
		{
			TChild child = _children[index];
			child.LocalRectChanged -= OnChildRectChanged;
			child.Status.SelfActivated -= OnChildActivatedOrDeactived;
			child.Status.SelfDeactivated -= OnChildActivatedOrDeactived;
			child.Status.SelfRenderingActivated -= OnChildRenderingActivatedOrDeactivated;
			child.Status.SelfRenderingDeactivated -= OnChildRenderingActivatedOrDeactivated;
			child.HasIdentityTransformChanged -= OnChildHasIdentityTransformChanged;
			ChildInfo info = _childInfos[child];
			if (info.IsInVisibleChildrenList) _visibleChildren.Remove(child);
			_children.RemoveAt(index);
			_childInfos.Remove(child);
			_renderNode.RemoveAt(index);
			child.UnsetParent();
			child.SetRootRecursive(null);
			info.RenderNodeToggle.Clear();
			Debug.Assert(_visibleChildren.Count <= _children.Count);
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();
			ChildRemoved?.Invoke(this, new ChildEventArgs<TChild>(child));
		}

		/// <summary>
		/// Empties the list.
		/// </summary>
		public void Clear()
		{
			while (Count > 0)
				RemoveAt(Count - 1);
		}

		/// <summary>
		/// Indicates if this list contains the specified child.
		/// </summary>
		/// <param name="child">The child to be checked.</param>
		/// <returns>True if the child is in this list.</returns>
		public bool Contains(TChild child) => _children.Contains(child);

		/// <summary>
		/// Returns the zero based index of the specified child.
		/// If the child is not inside this list, this function will return -1.
		/// </summary>
		public int IndexOf(TChild child) => _children.IndexOf(child);

		void ICollection<TChild>.CopyTo(TChild[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);

		/// <summary>
		/// Moves the specified child to the new index.
		/// </summary>
		/// <param name="child">The child to be moved.</param>
		/// <param name="newIndex">The new (zero based) index in which to put the child.</param>
		public void MoveChild(TChild child, int newIndex)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			if (newIndex < 0 || newIndex >= Count) throw new ArgumentOutOfRangeException(nameof(newIndex));
			int oldIndex = IndexOf(child);
			if (oldIndex < 0) throw new InvalidOperationException("The list does not contain the specified child.");
			if (newIndex == oldIndex) return;
			ChildInfo info = _childInfos[child];
			_children.RemoveAt(oldIndex);
			_renderNode.RemoveAt(oldIndex);
			_children.Insert(newIndex, child);
			_renderNode.Insert(newIndex, info.RenderNodeToggle);
			if (info.IsInVisibleChildrenList)
			{
				_visibleChildren.Remove(child);
				int newVisIndex = -1;
				for (int i = (newIndex - 1); i >= 0; i--)
				{
					TChild c = _children[i];
					int s = _visibleChildren.IndexOf(c);
					if (s >= 0)
					{
						newVisIndex = s;
						break;
					}
				}
				_visibleChildren.Insert((newVisIndex + 1), child);
				Debug.Assert(_visibleChildren.Count <= _children.Count);
			}
			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Moves the specified child to the end of the list.
		/// </summary>
		/// <param name="child">The child to raise to front.</param>
		public void RaiseToFront(TChild child)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			MoveChild(child, _children.Count - 1);
		}

		void IChildRaiseable.RaiseToFront(IChildWidget child)
		{
			RaiseToFront((TChild)child);
		}

		/// <summary>
		/// Moves the specified child to the start of the list.
		/// </summary>
		/// <param name="child">The child to lower to back.</param>
		public void LowerToback(TChild child)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			MoveChild(child, 0);
		}

		/// <summary>
		/// Sorts the current collection using the default comparer.
		/// </summary>
		public void Sort()
		{
			_children.Sort();
			RebuildRenderList();
			RebuildVisibilityList();
			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sorts the current collection using the specified comparer.
		/// </summary>
		/// <param name="comparer">The comparer to use as part of the sort.</param>
		public void Sort(IComparer<TChild> comparer)
		{
			if (comparer == null) throw new ArgumentNullException(nameof(comparer));
			_children.Sort(comparer);
			RebuildRenderList();
			RebuildVisibilityList();
			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sorts a range of the current collection using the specified comparer.
		/// </summary>
		/// <param name="index">The index from which to start the sort.</param>
		/// <param name="count">The number of items to sort.</param>
		/// <param name="comparer">The comparer to use as part of the sort.</param>
		public void Sort(int index, int count, IComparer<TChild> comparer)
		{
			if (comparer == null) throw new ArgumentNullException(nameof(comparer));
			_children.Sort(index, count, comparer);
			RebuildRenderList();
			RebuildVisibilityList();
			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sorts the current collection using the specified comparison.
		/// </summary>
		/// <param name="comparison">The delegate that is used to compare children.</param>
		public void Sort(Comparison<TChild> comparison)
		{
			if (comparison == null) throw new ArgumentNullException(nameof(comparison));
			_children.Sort(comparison);
			RebuildRenderList();
			RebuildVisibilityList();
			ChildOrderChanged?.Invoke(this, EventArgs.Empty);
		}
		
		#endregion
		#region Data Binding

		/// <summary>
		/// Binds this list of widgets to a data source (which is observable).
		/// </summary>
		/// <param name="dataSource">The data source to use for the databinding.</param>
		/// <param name="widgetCreator">The widget creation function used for the data source.</param>
		/// <param name="widgetUpdater">The optional widget updater used for the data source.</param>
		/// <typeparam name="TData">The type of data that is contained in the data source.</typeparam>
		/// <returns>Returns a data binder object, which describes the current active data binding on this list.</returns>
		public DataBinder<TChild, TData> BindToData<TData>(IDataSource<TData> dataSource, DataBinder<TChild, TData>.WidgetCreator widgetCreator, DataBinder<TChild, TData>.WidgetUpdater widgetUpdater = null)
		{
			_dataBinder?.Dispose();
			DataBinder<TChild, TData> dataBinder = new DataBinder<TChild, TData>(this, dataSource, widgetCreator, widgetUpdater);
			_dataBinder = dataBinder;
			return dataBinder;
		}

		/// <summary>
		/// Binds this list of widgets to a static data list.
		/// </summary>
		/// <param name="staticList">The static list of data, which has a fixed length (i.e. widgets will be added and removed as the list changes).</param>
		/// <param name="widgetCreator">The widget creation function used for the data source.</param>
		/// <param name="widgetUpdater">The optional widget updater used for the data source.</param>
		/// <typeparam name="TData">The type of data that is contained in the data source.</typeparam>
		/// <returns>Returns a data binder object, which describes the current active data binding on this list.</returns>
		public DataBinder<TChild, TData> BindToData<TData>(IList<TData> staticList, DataBinder<TChild, TData>.WidgetCreator widgetCreator, DataBinder<TChild, TData>.WidgetUpdater widgetUpdater = null)
		{
			_dataBinder?.Dispose();
			DataBinder<TChild, TData> dataBinder = new DataBinder<TChild, TData>(this, staticList, widgetCreator, widgetUpdater);
			_dataBinder = dataBinder;
			return dataBinder;
		}

		#endregion
		#region Enumerators

		/// <summary>
		/// Returns an enumerator that enumerates the collection of children in render order.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<TChild> GetEnumerator() => _children.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		
		bool IWidgetParent.SuppressChildAutoWidth(Widget widget) => SuppressChildAutoWidth(widget);
		bool IWidgetParent.SuppressChildAutoHeight(Widget widget) => SuppressChildAutoHeight(widget);
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) => WriteTo(writer, progressTracker);
		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) => ReadContentFrom(reader, progressTracker);

		#endregion
		#region Protected Methods

		/// <summary>
		/// Writes this object's serialization date to the specified GenericSerialWriter.
		/// </summary>
		protected virtual void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			using (progressTracker?.BeginSubOperation(2f))
			{
				writer.ReflectiveWrite(this, progressTracker);
				progressTracker?.IncreaseProgress();
				writer.WriteToPath("Widgets", this, typeof(IList<TChild>));
				progressTracker?.IncreaseProgress();
			}
		}

		/// <summary>
		/// Reads this object's serilization data from the specified GenericSerialReader.
		/// This method cannot change any of the final fields of the nested serializable objects.
		/// </summary>
		protected virtual void ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
		{
			using (progressTracker?.BeginSubOperation(2f))
			{
				reader.ReflectiveRead(this, false, progressTracker);
				progressTracker?.IncreaseProgress();
				if (reader.HasValueAt("Widgets")) reader.ReadContentFromPath("Widgets", this, typeof(IList<TChild>));
				progressTracker?.IncreaseProgress();
			}
		}

		/// <summary>
		/// Returns true if this list contains a child widget that should be forcefully rendered regardless of whether the
		/// owning widget is active.
		/// </summary>
		protected internal override bool ShouldForceWidgetRenderingWhenInactive()
		{
			if (!ChildrenForceParentRendering) return false;
			foreach (TChild child in _children)
			{
				if (child.ShouldForceWidgetRenderingWhenInactive(false)) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an enumerable sequence of all of the widget children (excluding non-widget components).
		/// </summary>
		protected internal override IEnumerable<Widget> GetChainedWidgets()
		{
			foreach (TChild child in this)
			{
				if (child is Widget widget)
					yield return widget;
			}
		}


		/// <summary>
		/// Returns an enumerator that lists all children widgets at the specified point.
		/// The results are sorted in top-Z-Order first.
		/// </summary>
		/// <param name="uiPoint">The UI coordinate at which to perform the hit test.</param>
		/// <param name="inputActiveOnly">Indicates if the behavior should be restricted to only widgets with receiving input.</param>
		/// <param name="frontOccludesBack">This parameter indicates that widgets which are active and cover areas of other widgets shall cause traversal of the hierarchy to end.</param>
		/// <param name="condition">An optional condition to apply to the specific item before adding it to the enumeration.</param>
		protected internal override IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i] is Widget child)
				{
					foreach (Widget w in child.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition)) yield return w;
					if (frontOccludesBack && child.IsActive && child.ScreenRect.Contains(uiPoint))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Indicates if the specified child widget's auto width should be ignored.
		/// </summary>
		protected virtual bool SuppressChildAutoWidth(Widget widget) => false;
		/// <summary>
		/// Indicates if the specified child widget's auto height should be ignored.
		/// </summary>
		protected virtual bool SuppressChildAutoHeight(Widget widget) => false;

		#endregion
		#region Private Methods

		private void RebuildRenderList()
		{
			_renderNode.Clear();
			for (int i = 0; i < _children.Count; i++)
			{
				ChildInfo info = _childInfos[_children[i]];
				_renderNode.Add(info.RenderNodeToggle);
			}
		}

		private void RebuildVisibilityList()
		{
			_visibleChildren.Clear();
			for (int i = 0; i < _children.Count; i++)
			{
				TChild child = _children[i];
				ChildInfo info = _childInfos[child];
				if (info.IsInVisibleChildrenList)
				{
					_visibleChildren.Add(child);
					Debug.Assert(_visibleChildren.Count <= _children.Count);
				}
			}
		}

		private void RefreshAllVisibility()
		{
			foreach (ChildInfo info in _childInfos.Values) RefreshVisibilityOf(info);
		}

		private void RefreshVisibilityOf(ChildInfo info)
		{
			//child is visible if the child is rendering active, and either culling is disabled, or the rects intersect
			bool visible = info.Child.Status.IsSelfRenderingActive && (!(CullChildren && info.Child.HasIdentityTransform) || _clipRect.ScreenRect.IntersectsWith(info.Child.ScreenRect));
			info.RenderNodeToggle.IsEnabled = visible;
			if (visible != info.IsInVisibleChildrenList)
			{
				if (visible)
				{
					int j = 0; //index for visibleChildren
					for (int i = 0; i < _children.Count; i++)
					{
						TChild c = _children[i];
						if (c == info.Child || j >= _visibleChildren.Count)
						{
							_visibleChildren.Insert(j, info.Child);
							Debug.Assert(_visibleChildren.Count <= _children.Count);
							break;
						}

						if (c == _visibleChildren[j])
						{
							j++;
						}
					}
				}
				else
				{
					_visibleChildren.Remove(info.Child);
					info.Child.OnMouseLeftParent();
				}

				info.IsInVisibleChildrenList = visible;
			}
		}

		private void RefreshClipper()
		{
			_renderNode.Clipper = ClipChildren ? _clipRect.ScreenRect : new Rect?();
		}

		/// <summary>
		/// Invalidates DesiredScreenWidth.
		/// This should be called one of the following changes:
		/// 1) the desired width of this list (if applicable) may have changed.
		/// 2) Any child's desired width changed (including added/removed children).
		/// 3) Any changes to appearance or geometry of the children.
		/// </summary>
		protected virtual void InvalidateDesiredWidth()
		{
			_needsRefreshDesiredWidth = true;
			e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Invalidates DesiredScreenHeight.
		/// This should be called one of the following changes:
		/// 1) the desired height of this list (if applicable) may have changed.
		/// 2) Any child's desired height changed (including added/removed children).
		/// 3) Any changes to appearance or geometry of the children.
		/// </summary>
		protected virtual void InvalidateDesiredHeight()
		{
			_needsRefreshDesiredHeight = true;
			e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Invalidates ContentsBounds.
		/// </summary>
		protected virtual void InvalidateContentsBounds()
		{
			if (!_needsRefreshContentsBounds)
			{
				_needsRefreshContentsBounds = true;
				e_contentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void RefreshDesiredWidth()
		{
			if (_needsRefreshDesiredWidth)
			{
				_desiredSize = SelfActive ? CalculateDesiredSizes() : Vector2D.Zero;
				_needsRefreshDesiredWidth = false;
				_needsRefreshDesiredHeight = false;
			}
		}

		private void RefreshDesiredHeight()
		{
			if (_needsRefreshDesiredHeight)
			{
				_desiredSize = SelfActive ? CalculateDesiredSizes() : Vector2D.Zero;
				_needsRefreshDesiredHeight = false;
				_needsRefreshDesiredWidth = false;
			}
		}

		/// <summary>
		/// Recaluates the size, in screen space units, that is desired by this list.
		/// </summary>
		protected virtual Vector2D CalculateDesiredSizes()
		{
			Rect result = new Rect(Vector2D.Zero, Vector2D.Zero);
			foreach (TChild child in this)
			{
				if (child.Status.SelfActive)
				{
					Rect? rect = GetChildDesiredRect(child);
					if (rect != null) result = Rect.BoundRects(result, rect.Value);
				}
			}

			return new Vector2D(result.Width + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right,
				result.Height + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom);
		}

		/// <summary>
		/// Returns the local space rectangle for the specified child that should be considered when calculating the desired size of this list.
		/// </summary>
		protected static Rect? GetChildDesiredRect(TChild child)
		{
			Rect localRect = child.LocalRect;
			if (child is Widget widget)
			{
				if (widget.AutoSize.IgnoreForParentAutoSize) return null;
				if (widget.AutoSize.AutoWidthMode != AutoSizeMode.None)
				{
					float width = widget.AutoSize.DesiredScreenWidth;
					float appliedAnchor = localRect.X + localRect.Width * widget.AutoSize.Anchor.X;
					localRect.X = appliedAnchor - width * widget.AutoSize.Anchor.X;
					localRect.Width = width;
				}

				if (widget.AutoSize.AutoHeightMode != AutoSizeMode.None)
				{
					float height = widget.AutoSize.DesiredScreenHeight;
					float appliedAnchor = localRect.Y + localRect.Height * widget.AutoSize.Anchor.Y;
					localRect.Y = appliedAnchor - height * widget.AutoSize.Anchor.Y;
					localRect.Height = height;
				}
			}

			return localRect;
		}
		
		private void RefreshContentsBounds()
		{
			if (_needsRefreshContentsBounds)
			{
				_contentsBounds = CalculateContentsBounds();
				_needsRefreshContentsBounds = false;
			}
		}

		/// <summary>
		/// Calculates the bounding Rect of all of the trees contained in the collection.
		/// </summary>
		protected virtual Rect CalculateContentsBounds()
		{
			Rect? result = null;
			foreach (TChild child in this)
			{
				if (child.Status.SelfActive)
				{
					if (result == null) result = child.LocalRect;
					else result = Rect.BoundRects(result.Value, child.LocalRect);
				}
			}

			return result ?? Rect.Zero;
		}

		#endregion
		#region Event Handlers

		/// <summary>
		/// Called when the mouse enters this clipper.
		/// </summary>
		/// <returns>Returns true if this clipper or any of its descendents. This method should not return true if only descendents of this clipper own the mouse action.</returns>
		protected internal override bool OnMouseEntered() => OnMouseStayed();

		/// <summary>
		/// Called constantly as the mouse stays inside the clipper.
		/// </summary>
		/// <returns>Return true if this component or any descendents should get the full treatment for having consumed a mouse action.</returns>
		protected internal override bool OnMouseStayed()
		{
			bool mouseInside = ClipScreenRect.Contains(Root.UIMouseLocation);
			if (mouseInside)
			{
				IsMouseOver = true;
				bool result = false;
				_isProcessingMouseStayed = true;
				Debug.Assert(_visibleChildrenCopy.Count == 0);
				_visibleChildrenCopy.AddRange(_visibleChildren);
				for (int i = _visibleChildrenCopy.Count - 1; i >= 0; i--) result |= _visibleChildrenCopy[i].OnMouseInParent(result);
				_visibleChildrenCopy.Clear();
				_isProcessingMouseStayed = false;
				if (_hasQueuedMouseLeft)
				{
					ProcessMouseLeft();
					_hasQueuedMouseLeft = false;
				}

				return result;
			}
			else
			{
				OnMouseLeft();
				return false;
			}
		}

		/// <summary>
		/// Called when the mouse leaves this clipper.
		/// </summary>
		protected internal override void OnMouseLeft()
		{
			if (IsMouseOver)
			{
				if (_isProcessingMouseStayed) _hasQueuedMouseLeft = true;
				else ProcessMouseLeft();
			}
		}

		/// <summary>
		/// Called when the UI scale changes.
		/// </summary>
		protected internal override void OnUIScaleChanged(float newScale)
		{
			foreach (TChild child in this)
				child.OnUIScaleChanged(newScale);
		}

		private void ProcessMouseLeft()
		{
			IsMouseOver = false;
			Debug.Assert(_visibleChildrenCopy.Count == 0);
			_visibleChildrenCopy.AddRange(_visibleChildren);
			for (int i = 0; i < _visibleChildrenCopy.Count; i++) _visibleChildrenCopy[i].OnMouseLeftParent();
			_visibleChildrenCopy.Clear();
		}

		/// <summary>
		/// Called when this component is attached to its parent.
		/// </summary>
		protected override void OnComponentAttached(Widget widget)
		{
			if (e_beforeDraw != null || e_beforeDrawDescendents != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents += OnWidgetBeforeFrameDraw;
			if (e_afterDraw != null || e_afterDrawDescendents != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents += OnWidgetAfterFrameDraw;
			if (e_beforeInput != null || e_beforeInputDescendents != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents += OnWidgetBeforeFrameInput;
			if (e_afterInput != null || e_afterInputDescendents != null) ((IFrameEvents)Widget).AfterFrameInputDescendents += OnWidgetAfterFrameInput;
			Widget.RenderingActivated += OnWidgetRenderingActivated;
			Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;
			_widgetRenderingActive = Widget.IsRenderingActive;
			if (_widgetRenderingActive && SelfActive) e_renderingActivated?.Invoke(this, EventArgs.Empty);
			Widget.InputActivated += OnWidgetInputActivated;
			Widget.InputDeactivated += OnWidgetInputDeactivated;
			_widgetInputActive = Widget.IsInputActive;
			if (_widgetInputActive) e_inputActivated?.Invoke(this, EventArgs.Empty);
			foreach (TChild c in this) c.SetRootRecursive(widget.Root);
			widget.RootChanged += OnRootChanged;
		}

		/// <summary>
		/// Called when this component is deattached from its parent.
		/// </summary>
		protected override void OnComponentDetaching(Widget widget)
		{
			if (e_beforeDraw != null || e_beforeDrawDescendents != null) ((IFrameEvents)Widget).BeforeFrameDrawDescendents -= OnWidgetBeforeFrameDraw;
			if (e_afterDraw != null || e_afterDrawDescendents != null) ((IFrameEvents)Widget).AfterFrameDrawDescendents -= OnWidgetAfterFrameDraw;
			if (e_beforeInput != null || e_beforeInputDescendents != null) ((IFrameEvents)Widget).BeforeFrameInputDescendents -= OnWidgetBeforeFrameInput;
			if (e_afterInput != null || e_afterInputDescendents != null) ((IFrameEvents)Widget).AfterFrameInputDescendents -= OnWidgetAfterFrameInput;
			Widget.InputActivated -= OnWidgetInputActivated;
			Widget.InputDeactivated -= OnWidgetInputDeactivated;
			if (_widgetInputActive)
			{
				_widgetInputActive = false;
				e_inputDeactivated?.Invoke(this, EventArgs.Empty);
			}

			Widget.RenderingActivated -= OnWidgetRenderingActivated;
			Widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;
			if (_widgetRenderingActive)
			{
				_widgetRenderingActive = false;
				if (SelfActive) e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
			}

			widget.RootChanged -= OnRootChanged;
			foreach (TChild c in this) c.SetRootRecursive(null);
		}

		private void OnSelfActiveChanged(object sender, EventArgs e)
		{
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
		}

		private void OnRootChanged(object sender, EventArgs e)
		{
			foreach (TChild child in this)
				child.SetRootRecursive(Widget.Root);
		}

		private void OnOffsetChanged(object sender, ValueChangedEventArgs<Vector2D> e)
		{
			OnScreenRectChanged(null, null);
		}

		private void OnScreenRectChanged(object sender, RectEventArgs e)
		{
			_suppressChildRectChanged = true;
			Rect clip = ClipPadding.ShrinkRect(RectProvider.ScreenRect);
			_clipRect.ScreenRect = clip;
			clip = BorderPadding.ShrinkRect(clip);
			_clientRect.ScreenRect = clip;
			if (OffsetProvider != null)  clip.Location += OffsetProvider.Value;
			_offsetClientRect.ScreenRect = clip;
			_suppressChildRectChanged = false;
			RefreshAllVisibility();
			RefreshClipper();
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();
		}

		private void OnChildRectChanged(object sender, RectEventArgs e)
		{
			if (!_suppressChildRectChanged)
			{
				ChildInfo info = _childInfos[(TChild)sender];
				RefreshVisibilityOf(info);
				InvalidateDesiredWidth();
				InvalidateDesiredHeight();
				InvalidateContentsBounds();
			}
		}

		private void OnChildActivatedOrDeactived(object sender, EventArgs e)
		{
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
			InvalidateContentsBounds();
		}

		private void OnChildRenderingActivatedOrDeactivated(object sender, EventArgs e)
		{
			ChildInfo info = _childInfos[(TChild) sender];
			RefreshVisibilityOf(info);
		}

		private void OnChildHasIdentityTransformChanged(object sender, EventArgs e)
		{
			ChildInfo info = _childInfos[(TChild) sender];
			RefreshVisibilityOf(info);
		}

		private void OnWidgetInputActivated(object sender, EventArgs e)
		{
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

		private void OnWidgetRenderingActivated(object sender, EventArgs e)
		{
			if (!_widgetRenderingActive)
			{
				_widgetRenderingActive = true;
				if (SelfActive) e_renderingActivated?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnWidgetRenderingDeactivated(object sender, EventArgs e)
		{
			if (_widgetRenderingActive)
			{
				_widgetRenderingActive = false;
				if (SelfActive) e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
			}
		}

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

		#endregion

		#region Desired Size Estimation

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

		#endregion
		#region Contents Bounds Estimation

		event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged
		{
			add { e_contentsBoundsPotentiallyChanged += value; }
			remove { e_contentsBoundsPotentiallyChanged -= value; }
		}
		
		Rect IContentsBoundsProvider.ContentsBounds
		{
			get
			{
				RefreshContentsBounds();
				return _contentsBounds;
			}
		}

		#endregion
		#endregion
}
