using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.ToolTips;

namespace Halfling.Gui
{
	/// <summary>
	/// The base of every GUI element. A widget has a rect (local to its parent's client rect), an active / input / rendering
	/// status combined with its parent's, an ordered list of components that give it looks and behaviour (sprites, text,
	/// children, controllers), and a render node that draws those components in order.
	/// </summary>
	public partial class Widget : IChildWidget, IWidgetStatus, IFrameEvents, IRectProvider
	{
		#region Static

		private static Widget p_default;

		/// <summary>
		/// Settings new widgets copy from. Only copy from it; don't change it.
		/// </summary>
		public static Widget Default
		{
			get
			{
				if (p_default == null)
				{
					p_default = new Widget(null);
				}
				return p_default;
			}
			set
			{
				p_default = value;
			}
		}

		#endregion

		#region Fields

		private readonly InternalNode _renderNode;
		private IWidgetParent p_parent;
		private IGuiRoot p_root;
		private string p_name;

		private bool p_selfActive = true;
		private bool p_selfInputActive = true;
		private bool p_blocksInput;
		private bool p_isMouseOver;
		private DockMode p_dockMode = DockMode.None;

		private Rect p_localRect;
		private Rect p_screenRect;
		private Rect? p_anchorRect;
		private float? p_percentileX, p_percentileY, p_percentileWidth, p_percentileHeight;

		// last values reported, so that changes are raised exactly once
		private bool _wasActive;
		private bool _wasInputActive;
		private bool _wasRenderingActive;
		private bool _wasSelfRenderingActive;
		private bool _hadIdentityTransform = true;

		private int _copySettingsDepth;

		private EventHandler<EventArgs> e_beforeFrameDraw;
		private EventHandler<EventArgs> e_beforeFrameDrawDescendents;
		private EventHandler<EventArgs> e_afterFrameDraw;
		private EventHandler<EventArgs> e_afterFrameDrawDescendents;
		private EventHandler<EventArgs> e_beforeFrameInput;
		private EventHandler<EventArgs> e_beforeFrameInputDescendents;
		private EventHandler<EventArgs> e_afterFrameInput;
		private EventHandler<EventArgs> e_afterFrameInputDescendents;

		#endregion

		#region Events

		public event EventHandler<EventArgs> Activated;
		public event EventHandler<EventArgs> Deactivated;
		public event EventHandler<EventArgs> SelfActivated;
		public event EventHandler<EventArgs> SelfDeactivated;

		public event EventHandler<EventArgs> InputActivated;
		public event EventHandler<EventArgs> InputDeactivated;
		public event EventHandler<EventArgs> SelfInputActivated;
		public event EventHandler<EventArgs> SelfInputDeactivated;

		public event EventHandler<EventArgs> RenderingActivated;
		public event EventHandler<EventArgs> RenderingDeactivated;
		public event EventHandler<EventArgs> SelfRenderingActivated;
		public event EventHandler<EventArgs> SelfRenderingDeactivated;

		/// <summary>Raised when the widget starts being drawn (same as <see cref="SelfRenderingActivated"/>).</summary>
		public event EventHandler<EventArgs> RenderingEnabled
		{
			add { SelfRenderingActivated += value; }
			remove { SelfRenderingActivated -= value; }
		}

		/// <summary>Raised when the widget stops being drawn (same as <see cref="SelfRenderingDeactivated"/>).</summary>
		public event EventHandler<EventArgs> RenderingDisabled
		{
			add { SelfRenderingDeactivated += value; }
			remove { SelfRenderingDeactivated -= value; }
		}

		/// <summary>Same as <see cref="SelfInputActivated"/>.</summary>
		public event EventHandler<EventArgs> InputEnabled
		{
			add { SelfInputActivated += value; }
			remove { SelfInputActivated -= value; }
		}

		/// <summary>Same as <see cref="SelfInputDeactivated"/>.</summary>
		public event EventHandler<EventArgs> InputDisabled
		{
			add { SelfInputDeactivated += value; }
			remove { SelfInputDeactivated -= value; }
		}

		public event EventHandler<EventArgs> RootChanged;
		public event EventHandler<EventArgs> ParentChanged;
		/// <summary>Raised after the widget was given a parent.</summary>
		public event EventHandler<EventArgs> Parented;
		/// <summary>Raised after the widget was taken from its parent.</summary>
		public event EventHandler<EventArgs> Unparented;
		public event EventHandler<EventArgs> DockModeChanged;
		public event EventHandler<EventArgs> HasIdentityTransformChanged;

		public event EventHandler<RectEventArgs> LocalRectChanged;
		public event EventHandler<RectEventArgs> ScreenRectChanged;
		public event EventHandler<RectEventArgs> ScreenRectLocationChanged;
		public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

		/// <summary>Raised when the mouse enters the widget (and nothing in front of it took the mouse).</summary>
		public event EventHandler<EventArgs> MouseEntered;

		/// <summary>Raised when the mouse leaves the widget or something in front of it takes the mouse.</summary>
		public event EventHandler<EventArgs> MouseLeft;

		/// <summary>Raised after settings were copied into this widget from another.</summary>
		public event EventHandler<SettingsCopiedEventArgs> SettingsCopied;

		/// <summary>Raised before the widget is drawn.</summary>
		public event EventHandler<EventArgs> BeforeFrameDraw
		{
			add { e_beforeFrameDraw += value; }
			remove { e_beforeFrameDraw -= value; }
		}

		/// <summary>Raised after the widget is drawn.</summary>
		public event EventHandler<EventArgs> AfterFrameDraw
		{
			add { e_afterFrameDraw += value; }
			remove { e_afterFrameDraw -= value; }
		}

		/// <summary>Raised before the GUI handles input, while the widget is active.</summary>
		public event EventHandler<EventArgs> BeforeFrameInput
		{
			add { e_beforeFrameInput += value; }
			remove { e_beforeFrameInput -= value; }
		}

		/// <summary>Raised after the GUI handled input, while the widget is active.</summary>
		public event EventHandler<EventArgs> AfterFrameInput
		{
			add { e_afterFrameInput += value; }
			remove { e_afterFrameInput -= value; }
		}

		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
		{
			add { e_beforeFrameDrawDescendents += value; }
			remove { e_beforeFrameDrawDescendents -= value; }
		}

		event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
		{
			add { e_afterFrameDrawDescendents += value; }
			remove { e_afterFrameDrawDescendents -= value; }
		}

		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
		{
			add { e_beforeFrameInputDescendents += value; }
			remove { e_beforeFrameInputDescendents -= value; }
		}

		event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
		{
			add { e_afterFrameInputDescendents += value; }
			remove { e_afterFrameInputDescendents -= value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a widget, copying its settings from another one (or from nothing when null).
		/// </summary>
		public Widget(Widget copySettingsFrom)
		{
			_renderNode = new InternalNode();
			_renderNode.Name = GetType().Name;

			Components = new WidgetComponentCollection(this, _renderNode);
			ComponentToggles = new ActiveStateToggleCollection();

			RenderSettings = new WidgetRenderSettings(this);

			AutoSize = new WidgetAutoSizeController();
			Components.Add(AutoSize);

			_wasActive = IsActive;
			_wasInputActive = IsInputActive;
			_wasRenderingActive = IsRenderingActive;
			_wasSelfRenderingActive = IsSelfRenderingActive;
			_renderNode.IsEnabled = _wasSelfRenderingActive;

			if (copySettingsFrom != null)
			{
				CopySettingsFrom(copySettingsFrom);
			}
		}

		/// <summary>
		/// Creates a widget with the settings of <see cref="Default"/>.
		/// </summary>
		public Widget() : this(Default)
		{
		}

		#endregion

		#region Hierarchy

		/// <summary>A name, for finding and debugging.</summary>
		public string Name
		{
			get { return p_name; }
			set
			{
				p_name = value;
				_renderNode.Name = value ?? GetType().Name;
			}
		}

		/// <summary>The parent (a children list or a GUI root), or null.</summary>
		public IWidgetParent Parent
		{
			get { return p_parent; }
		}

		/// <summary>The GUI root this widget is under, or null.</summary>
		public IGuiRoot Root
		{
			get { return p_root; }
		}

		/// <summary>The components of this widget, in draw order.</summary>
		public WidgetComponentCollection Components { get; private set; }

		/// <summary>Toggles that switch components on and off (e.g. per input state).</summary>
		public ActiveStateToggleCollection ComponentToggles { get; private set; }

		/// <summary>Sizes the widget from the desired size of its content.</summary>
		public WidgetAutoSizeController AutoSize { get; private set; }

		/// <summary>Transform and color applied when drawing the widget.</summary>
		public WidgetRenderSettings RenderSettings { get; private set; }

		/// <summary>This widget's status (the widget itself).</summary>
		public IWidgetStatus Status
		{
			get { return this; }
		}

		/// <summary>This widget as rect provider.</summary>
		public IRectProvider RectProvider
		{
			get { return this; }
		}

		public void SetParent(IWidgetParent parent)
		{
			if (parent == null) throw new ArgumentNullException("parent");
			if (p_parent != null) throw new InvalidOperationException("The widget already has a parent.");

			p_parent = parent;
			parent.RectProvider.ScreenRectChanged += OnParentScreenRectChanged;
			parent.WidgetStatus.Activated += OnParentStatusChanged;
			parent.WidgetStatus.Deactivated += OnParentStatusChanged;
			parent.WidgetStatus.InputActivated += OnParentStatusChanged;
			parent.WidgetStatus.InputDeactivated += OnParentStatusChanged;
			parent.WidgetStatus.RenderingActivated += OnParentStatusChanged;
			parent.WidgetStatus.RenderingDeactivated += OnParentStatusChanged;
			parent.FrameEvents.BeforeFrameDrawDescendents += OnParentBeforeFrameDraw;
			parent.FrameEvents.AfterFrameDrawDescendents += OnParentAfterFrameDraw;
			parent.FrameEvents.BeforeFrameInputDescendents += OnParentBeforeFrameInput;
			parent.FrameEvents.AfterFrameInputDescendents += OnParentAfterFrameInput;

			ApplyPercentiles();
			RefreshStatus();
			ParentChanged?.Invoke(this, EventArgs.Empty);
			Parented?.Invoke(this, EventArgs.Empty);
		}

		public void UnsetParent()
		{
			IWidgetParent parent = p_parent;
			if (parent == null) return;

			parent.RectProvider.ScreenRectChanged -= OnParentScreenRectChanged;
			parent.WidgetStatus.Activated -= OnParentStatusChanged;
			parent.WidgetStatus.Deactivated -= OnParentStatusChanged;
			parent.WidgetStatus.InputActivated -= OnParentStatusChanged;
			parent.WidgetStatus.InputDeactivated -= OnParentStatusChanged;
			parent.WidgetStatus.RenderingActivated -= OnParentStatusChanged;
			parent.WidgetStatus.RenderingDeactivated -= OnParentStatusChanged;
			parent.FrameEvents.BeforeFrameDrawDescendents -= OnParentBeforeFrameDraw;
			parent.FrameEvents.AfterFrameDrawDescendents -= OnParentAfterFrameDraw;
			parent.FrameEvents.BeforeFrameInputDescendents -= OnParentBeforeFrameInput;
			parent.FrameEvents.AfterFrameInputDescendents -= OnParentAfterFrameInput;

			if (IsMouseOver) ProcessMouseLeft();

			p_parent = null;
			RefreshScreenRectFromLocal();
			RefreshStatus();
			ParentChanged?.Invoke(this, EventArgs.Empty);
			Unparented?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Sets the GUI root of this widget; children lists pass it on to their children.</summary>
		public void SetRootRecursive(IGuiRoot root)
		{
			if (root != p_root)
			{
				p_root = root;
				RootChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Moves this widget in front of its siblings.</summary>
		public void RaiseToFront()
		{
			(p_parent as IChildRaiseable)?.RaiseToFront(this);
		}

		/// <summary>Where this widget shows tool tips: a tool tip display among its components, else its parent's.</summary>
		public IToolTipDisplay GetToolTipDisplay()
		{
			IToolTipDisplay display = ToolTipDisplay ?? Components.Get<IToolTipDisplay>();
			if (display != null) return display;
			return p_parent?.ToolTipDisplay;
		}

		public IRenderTreeNode GetRenderNode()
		{
			return _renderNode;
		}

		/// <summary>Widgets whose input or drawing hangs off this one (children of children lists and the like).</summary>
		public IEnumerable<Widget> GetChainedWidgets()
		{
			foreach (WidgetComponent c in Components)
			{
				foreach (Widget w in c.GetChainedWidgets())
				{
					yield return w;
				}
			}
		}

		/// <summary>This widget and its descendants under a UI point, front-most first.</summary>
		public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
		{
			if (!IsRenderingActive) yield break;
			if (inputActiveOnly && !IsInputActive) yield break;

			for (int i = Components.Count - 1; i >= 0; i--)
			{
				WidgetComponent c = Components[i];
				if (!c.IsActive) continue;
				foreach (Widget w in c.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
				{
					yield return w;
				}
			}

			if (IsInsideShape(uiPoint) && (condition == null || condition(this)))
			{
				yield return this;
			}
		}

		public virtual void OnUIScaleChanged(float newScale)
		{
			foreach (WidgetComponent c in Components)
			{
				c.OnUIScaleChanged(newScale);
			}
		}

		bool IChildWidget.ShouldForceWidgetRenderingWhenInactive(bool includeSelf)
		{
			return ShouldForceWidgetRenderingWhenInactive(includeSelf);
		}

		/// <summary>True if a component wants the widget drawn while inactive (or, with includeSelf, if it is active anyway).</summary>
		public bool ShouldForceWidgetRenderingWhenInactive(bool includeSelf)
		{
			if (includeSelf && p_selfActive) return true;
			foreach (WidgetComponent c in Components)
			{
				if (c.SelfActive && c.ShouldForceWidgetRenderingWhenInactive()) return true;
			}
			return false;
		}

		internal void OnComponentAddedInternal(WidgetComponent component)
		{
			RefreshStatus();
		}

		internal void OnComponentRemovedInternal(WidgetComponent component)
		{
			ComponentToggles.Remove(component);
			RefreshStatus();
		}

		#endregion

		#region Status

		/// <summary>Whether the widget itself is switched on (ignoring its parent).</summary>
		public bool SelfActive
		{
			get { return p_selfActive; }
			set
			{
				if (value != p_selfActive)
				{
					p_selfActive = value;
					if (value) SelfActivated?.Invoke(this, EventArgs.Empty);
					else SelfDeactivated?.Invoke(this, EventArgs.Empty);
					RefreshStatus();
				}
			}
		}

		/// <summary>Whether the widget itself takes input (ignoring its parent).</summary>
		public bool SelfInputActive
		{
			get { return p_selfInputActive; }
			set
			{
				if (value != p_selfInputActive)
				{
					p_selfInputActive = value;
					if (value) SelfInputActivated?.Invoke(this, EventArgs.Empty);
					else SelfInputDeactivated?.Invoke(this, EventArgs.Empty);
					RefreshStatus();
				}
			}
		}

		/// <summary>Active and every parent active, up to a GUI root (a widget in no GUI is not active).</summary>
		public bool IsActive
		{
			get { return p_selfActive && p_parent != null && p_parent.WidgetStatus.IsActive; }
		}

		/// <summary>Active, taking input, and every parent taking input.</summary>
		public bool IsInputActive
		{
			get { return IsActive && p_selfInputActive && (p_parent == null || p_parent.WidgetStatus.IsInputActive); }
		}

		/// <summary>Same as <see cref="SelfInputActive"/>.</summary>
		public bool IsInputEnabled
		{
			get { return p_selfInputActive; }
			set { SelfInputActive = value; }
		}

		/// <summary>Drawn by itself (active, or forced to draw by a component).</summary>
		public bool IsSelfRenderingActive
		{
			get { return p_selfActive || ShouldForceWidgetRenderingWhenInactive(false); }
		}

		/// <summary>Same as <see cref="IsSelfRenderingActive"/>.</summary>
		public bool IsRenderingEnabled
		{
			get { return IsSelfRenderingActive; }
		}

		/// <summary>Drawn by itself and every parent drawn.</summary>
		public bool IsRenderingActive
		{
			get { return IsSelfRenderingActive && (p_parent == null || p_parent.WidgetStatus.IsRenderingActive); }
		}

		/// <summary>True if the mouse is over the widget and nothing in front took it.</summary>
		public bool IsMouseOver
		{
			get { return p_isMouseOver; }
		}

		/// <summary>True if the widget takes the mouse, so that widgets behind it don't get it.</summary>
		public bool BlocksInput
		{
			get { return p_blocksInput; }
			set { p_blocksInput = value; }
		}

		/// <summary>Re-reads the combined status and raises the events of what changed.</summary>
		protected void RefreshStatus()
		{
			bool selfRendering = IsSelfRenderingActive;
			if (selfRendering != _wasSelfRenderingActive)
			{
				_wasSelfRenderingActive = selfRendering;
				_renderNode.IsEnabled = selfRendering;
				if (selfRendering) SelfRenderingActivated?.Invoke(this, EventArgs.Empty);
				else SelfRenderingDeactivated?.Invoke(this, EventArgs.Empty);
			}

			bool active = IsActive;
			bool inputActive = IsInputActive;
			bool rendering = IsRenderingActive;

			if (active != _wasActive)
			{
				_wasActive = active;
				if (!active && p_isMouseOver) ProcessMouseLeft();
				if (active) Activated?.Invoke(this, EventArgs.Empty);
				else Deactivated?.Invoke(this, EventArgs.Empty);
			}

			if (inputActive != _wasInputActive)
			{
				_wasInputActive = inputActive;
				if (!inputActive && p_isMouseOver) ProcessMouseLeft();
				if (inputActive) InputActivated?.Invoke(this, EventArgs.Empty);
				else InputDeactivated?.Invoke(this, EventArgs.Empty);
			}

			if (rendering != _wasRenderingActive)
			{
				_wasRenderingActive = rendering;
				if (rendering) RenderingActivated?.Invoke(this, EventArgs.Empty);
				else RenderingDeactivated?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnParentStatusChanged(object sender, EventArgs e)
		{
			RefreshStatus();
		}

		#endregion

		#region Rects

		/// <summary>The rect relative to the parent's client rect; when anchored, relative to the anchors (its edges are added to the anchors' edges).</summary>
		public Rect LocalRect
		{
			get { return p_localRect; }
			set
			{
				SetLocalRect(value);
			}
		}

		/// <summary>The rect in UI space.</summary>
		public Rect ScreenRect
		{
			get { return p_screenRect; }
			set
			{
				Vector2D parentLoc = GetParentScreenRect().Location;
				Rect anchors = GetAnchors();
				LocalRect = new Rect(value.X - parentLoc.X - anchors.X, value.Y - parentLoc.Y - anchors.Y, value.Width - anchors.Width, value.Height - anchors.Height);
			}
		}

		/// <summary>Same as <see cref="LocalRect"/>.</summary>
		public Rect Rect
		{
			get { return LocalRect; }
			set { LocalRect = value; }
		}

		public Vector2D Location
		{
			get { return p_localRect.Location; }
			set { LocalRect = new Rect(value, p_localRect.Size); }
		}

		public Vector2D Size
		{
			get { return p_localRect.Size; }
			set { LocalRect = new Rect(p_localRect.Location, value); }
		}

		public float X
		{
			get { return p_localRect.X; }
			set { LocalRect = new Rect(value, p_localRect.Y, p_localRect.Width, p_localRect.Height); }
		}

		public float Y
		{
			get { return p_localRect.Y; }
			set { LocalRect = new Rect(p_localRect.X, value, p_localRect.Width, p_localRect.Height); }
		}

		public float Width
		{
			get { return p_localRect.Width; }
			set { LocalRect = new Rect(p_localRect.X, p_localRect.Y, value, p_localRect.Height); }
		}

		public float Height
		{
			get { return p_localRect.Height; }
			set { LocalRect = new Rect(p_localRect.X, p_localRect.Y, p_localRect.Width, value); }
		}

		/// <summary>Left edge; setting it moves the edge and keeps the right edge.</summary>
		public float Left
		{
			get { return p_localRect.X; }
			set { LocalRect = Rect.FromEdges(value, p_localRect.Y, p_localRect.X + p_localRect.Width, p_localRect.Y + p_localRect.Height); }
		}

		/// <summary>Top edge; setting it moves the edge and keeps the bottom edge.</summary>
		public float Top
		{
			get { return p_localRect.Y; }
			set { LocalRect = Rect.FromEdges(p_localRect.X, value, p_localRect.X + p_localRect.Width, p_localRect.Y + p_localRect.Height); }
		}

		/// <summary>Right edge; setting it moves the edge and keeps the left edge.</summary>
		public float Right
		{
			get { return p_localRect.X + p_localRect.Width; }
			set { LocalRect = Rect.FromEdges(p_localRect.X, p_localRect.Y, value, p_localRect.Y + p_localRect.Height); }
		}

		/// <summary>Bottom edge; setting it moves the edge and keeps the top edge.</summary>
		public float Bottom
		{
			get { return p_localRect.Y + p_localRect.Height; }
			set { LocalRect = Rect.FromEdges(p_localRect.X, p_localRect.Y, p_localRect.X + p_localRect.Width, value); }
		}

		/// <summary>
		/// Anchors as fractions of the parent's client rect (X, Y = where the top-left edges stick, X+Width, Y+Height = where the
		/// bottom-right edges stick). When set, <see cref="Rect"/> is relative to them, so the widget keeps its distances to
		/// the anchors as the parent resizes or the anchors move. Null: the rect is relative to the parent's client rect.
		/// </summary>
		public Rect? AnchorRect
		{
			get { return p_anchorRect; }
			set
			{
				p_anchorRect = value;
				RefreshScreenRectFromLocal();
			}
		}

		/// <summary>How a docking parent places this widget.</summary>
		public DockMode DockMode
		{
			get { return p_dockMode; }
			set
			{
				if (value != p_dockMode)
				{
					p_dockMode = value;
					DockModeChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The rect the widget wants to be given during layout, in percents (0..100) of the parent's client rect. Each part
		/// set is kept and applied to <see cref="LocalRect"/> when the widget is parented and each time the parent's client
		/// rect changes (before the parent's layout reads the child's rect); a part not set reads the local rect's.
		/// </summary>
		public Rect PercentileRect
		{
			get { return new Rect(PercentileX, PercentileY, PercentileWidth, PercentileHeight); }
			set { SetPercentiles(value.X, value.Y, value.Width, value.Height); }
		}

		public Vector2D PercentileLocation
		{
			get { return PercentileRect.Location; }
			set { SetPercentiles(value.X, value.Y, p_percentileWidth, p_percentileHeight); }
		}

		public Vector2D PercentileSize
		{
			get { return PercentileRect.Size; }
			set { SetPercentiles(p_percentileX, p_percentileY, value.X, value.Y); }
		}

		public float PercentileX
		{
			get { return p_percentileX ?? Div(p_localRect.X, GetParentScreenRect().Width) * 100; }
			set { SetPercentiles(value, p_percentileY, p_percentileWidth, p_percentileHeight); }
		}

		public float PercentileY
		{
			get { return p_percentileY ?? Div(p_localRect.Y, GetParentScreenRect().Height) * 100; }
			set { SetPercentiles(p_percentileX, value, p_percentileWidth, p_percentileHeight); }
		}

		public float PercentileWidth
		{
			get { return p_percentileWidth ?? Div(p_localRect.Width, GetParentScreenRect().Width) * 100; }
			set { SetPercentiles(p_percentileX, p_percentileY, value, p_percentileHeight); }
		}

		public float PercentileHeight
		{
			get { return p_percentileHeight ?? Div(p_localRect.Height, GetParentScreenRect().Height) * 100; }
			set { SetPercentiles(p_percentileX, p_percentileY, p_percentileWidth, value); }
		}

		public float PercentileLeft
		{
			get { return PercentileX; }
			set { SetPercentiles(value, p_percentileY, PercentileRight - value, p_percentileHeight); }
		}

		public float PercentileTop
		{
			get { return PercentileY; }
			set { SetPercentiles(p_percentileX, value, p_percentileWidth, PercentileBottom - value); }
		}

		public float PercentileRight
		{
			get { return PercentileX + PercentileWidth; }
			set { SetPercentiles(p_percentileX, p_percentileY, value - PercentileX, p_percentileHeight); }
		}

		public float PercentileBottom
		{
			get { return PercentileY + PercentileHeight; }
			set { SetPercentiles(p_percentileX, p_percentileY, p_percentileWidth, value - PercentileY); }
		}

		/// <summary>True if the widget is drawn without a render transform.</summary>
		public bool HasIdentityTransform
		{
			get { return RenderSettings.IsIdentity; }
		}

		/// <summary>Transforms a UI point into this widget's local space (relative to its screen rect's top-left).</summary>
		public Vector2D ScreenToLocal(Vector2D uiPoint)
		{
			return uiPoint - p_screenRect.Location;
		}

		/// <summary>Transforms a point local to this widget into UI space.</summary>
		public Vector2D LocalToScreen(Vector2D localPoint)
		{
			return localPoint + p_screenRect.Location;
		}

		internal void OnRenderSettingsChanged()
		{
			RenderSettings.ApplyTo(_renderNode, p_screenRect);
			bool identity = HasIdentityTransform;
			if (identity != _hadIdentityTransform)
			{
				_hadIdentityTransform = identity;
				HasIdentityTransformChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void SetLocalRect(Rect value)
		{
			if (float.IsNaN(value.X) || float.IsNaN(value.Y) || float.IsNaN(value.Width) || float.IsNaN(value.Height))
			{
				throw new ArgumentException("The rect can't have NaN components.", "value");
			}

			Rect old = p_localRect;
			p_localRect = value;

			// the screen rect first, so that LocalRectChanged handlers (a parent's culling) read the new one
			RefreshScreenRectFromLocal();

			if (old != value)
			{
				LocalRectChanged?.Invoke(this, new RectEventArgs(value, old));
			}
		}

		private Rect GetParentScreenRect()
		{
			return p_parent != null ? p_parent.RectProvider.ScreenRect : Rect.Zero;
		}

		/// <summary>The anchors in the parent's client space (zero when not anchored).</summary>
		private Rect GetAnchors()
		{
			if (!p_anchorRect.HasValue)
				return Rect.Zero;
			Rect a = p_anchorRect.Value;
			Vector2D parentSize = GetParentScreenRect().Size;
			return new Rect(a.X * parentSize.X, a.Y * parentSize.Y, a.Width * parentSize.X, a.Height * parentSize.Y);
		}

		private void RefreshScreenRectFromLocal()
		{
			Vector2D parentLoc = GetParentScreenRect().Location;
			Rect anchors = GetAnchors();
			Rect newRect = new Rect(p_localRect.X + parentLoc.X + anchors.X, p_localRect.Y + parentLoc.Y + anchors.Y,
				Math.Max(p_localRect.Width + anchors.Width, 0), Math.Max(p_localRect.Height + anchors.Height, 0));
			Rect old = p_screenRect;
			if (newRect != old)
			{
				p_screenRect = newRect;
				RenderSettings.ApplyTo(_renderNode, p_screenRect);

				RectEventArgs args = new RectEventArgs(newRect, old);
				ScreenRectChanged?.Invoke(this, args);
				if (newRect.X != old.X || newRect.Y != old.Y) ScreenRectLocationChanged?.Invoke(this, args);
				if (newRect.Width != old.Width || newRect.Height != old.Height) ScreenRectSizeChanged?.Invoke(this, args);
			}
		}

		private void OnParentScreenRectChanged(object sender, RectEventArgs e)
		{
			ApplyPercentiles();
		}

		private void SetPercentiles(float? x, float? y, float? width, float? height)
		{
			p_percentileX = x; p_percentileY = y; p_percentileWidth = width; p_percentileHeight = height;
			ApplyPercentiles();
		}

		/// <summary>The percentile rect's set parts, in the parent's client rect as it is now; the other parts stay.</summary>
		private void ApplyPercentiles()
		{
			Vector2D p = GetParentScreenRect().Size;
			LocalRect = new Rect(p_percentileX * p.X / 100 ?? p_localRect.X, p_percentileY * p.Y / 100 ?? p_localRect.Y,
				p_percentileWidth * p.X / 100 ?? p_localRect.Width, p_percentileHeight * p.Y / 100 ?? p_localRect.Height);
		}

		private static float Div(float a, float b)
		{
			return b != 0 ? a / b : 0;
		}

		#endregion

		#region Input

		/// <summary>
		/// Processes the mouse for this frame. Components (children lists first, as they are in front) get the mouse
		/// before the widget itself.
		/// </summary>
		/// <param name="suppressed">True if something in front already took the mouse.</param>
		/// <returns>True if this widget or something in it took the mouse.</returns>
		public virtual bool OnMouseInParent(bool suppressed)
		{
			if (!IsInputActive || !IsRenderingActive || p_root == null)
			{
				if (p_isMouseOver) ProcessMouseLeft();
				return false;
			}

			bool inside = !suppressed && IsInsideShape(p_root.UIMouseLocation);
			if (!inside)
			{
				if (p_isMouseOver) ProcessMouseLeft();
				return false;
			}

			bool entering = !p_isMouseOver;
			p_isMouseOver = true;

			bool result = false;
			for (int i = Components.Count - 1; i >= 0; i--)
			{
				WidgetComponent c = Components[i];
				if (!c.IsActive) continue;
				result |= entering ? c.OnMouseEntered() : c.OnMouseStayed();
			}

			if (entering)
			{
				MouseEntered?.Invoke(this, EventArgs.Empty);
			}

			ProcessMouseButtons(result);

			return result || p_blocksInput;
		}

		/// <summary>Called by the parent when the mouse left it.</summary>
		public virtual void OnMouseLeftParent()
		{
			if (p_isMouseOver) ProcessMouseLeft();
		}

		private void ProcessMouseLeft()
		{
			p_isMouseOver = false;
			foreach (WidgetComponent c in Components)
			{
				c.OnMouseLeft();
			}
			ForgetMouseButtons();
			MouseLeft?.Invoke(this, EventArgs.Empty);
		}

		partial void ProcessMouseButtonsPartial(bool takenByContent);
		partial void ForgetMouseButtonsPartial();

		private void ProcessMouseButtons(bool takenByContent)
		{
			ProcessMouseButtonsPartial(takenByContent);
		}

		private void ForgetMouseButtons()
		{
			ForgetMouseButtonsPartial();
		}

		#endregion

		#region Frame events

		private void OnParentBeforeFrameDraw(object sender, EventArgs e)
		{
			if (!IsSelfRenderingActive) return;
			e_beforeFrameDraw?.Invoke(this, EventArgs.Empty);
			e_beforeFrameDrawDescendents?.Invoke(this, EventArgs.Empty);
		}

		private void OnParentAfterFrameDraw(object sender, EventArgs e)
		{
			if (!IsSelfRenderingActive) return;
			e_afterFrameDraw?.Invoke(this, EventArgs.Empty);
			e_afterFrameDrawDescendents?.Invoke(this, EventArgs.Empty);
		}

		private void OnParentBeforeFrameInput(object sender, EventArgs e)
		{
			if (!p_selfActive) return;
			e_beforeFrameInput?.Invoke(this, EventArgs.Empty);
			e_beforeFrameInputDescendents?.Invoke(this, EventArgs.Empty);
		}

		private void OnParentAfterFrameInput(object sender, EventArgs e)
		{
			if (!p_selfActive) return;
			e_afterFrameInput?.Invoke(this, EventArgs.Empty);
			e_afterFrameInputDescendents?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Settings

		/// <summary>
		/// Copies the settings (not the parent, rect or children) of another widget.
		/// </summary>
		public void CopySettingsFrom(Widget other)
		{
			if (other == null) throw new ArgumentNullException("other");

			DoCopySettingsFrom<Widget>(w => { }, other, () =>
			{
				SelfActive = other.SelfActive;
				SelfInputActive = other.SelfInputActive;
				BlocksInput = other.BlocksInput;
				DockMode = other.DockMode;
				AnchorRect = other.AnchorRect;
				SetPercentiles(other.p_percentileX, other.p_percentileY, other.p_percentileWidth, other.p_percentileHeight);
				AutoSize.CopySettingsFrom(other.AutoSize);
				RenderSettings.CopySettingsFrom(other.RenderSettings);
				CopyTriggersFromPartial(other);
			});
		}

		partial void CopyTriggersFromPartial(Widget other);

		/// <summary>
		/// Runs a settings copy: first the base class's copy, then this class's own. <see cref="SettingsCopied"/> and
		/// <see cref="OnAfterSettingsCopied"/> run once, after the outermost copy is done.
		/// </summary>
		protected void DoCopySettingsFrom<T>(Action<T> desiredCopier, T other, Action myCopier) where T : Widget
		{
			if (other == null) throw new ArgumentNullException("other");

			_copySettingsDepth++;
			try
			{
				desiredCopier?.Invoke(other);
				myCopier?.Invoke();
			}
			finally
			{
				_copySettingsDepth--;
			}

			if (_copySettingsDepth == 0)
			{
				OnAfterSettingsCopied();
				SettingsCopied?.Invoke(this, new SettingsCopiedEventArgs(other, this));
			}
		}

		/// <summary>Called once after settings were copied into this widget.</summary>
		protected virtual void OnAfterSettingsCopied()
		{
		}

		#endregion

		public override string ToString()
		{
			return p_name != null ? GetType().Name + " '" + p_name + "'" : GetType().Name;
		}
	}
}
