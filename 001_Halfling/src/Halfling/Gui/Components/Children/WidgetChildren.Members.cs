/*
 * Holds the state behind WidgetChildren's status, frame-event, desired-size, contents-bounds and
 * child-raise interfaces. Three rect providers are created once, and desired size and contents
 * bounds are cached values with refresh flags that start true. Other flags track input and
 * rendering activity and mouse state, p_ fields back settable properties, and each e_ field holds
 * one event's handlers. ChildInfo pairs each child with an internal render node and a flag for
 * being in VisibleChildren.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.Values;

namespace Halfling.Gui.Components.Children
{
	// The interfaces WidgetChildren implements explicitly, and its state.
	public partial class WidgetChildren<TChild> : IWidgetStatus, IFrameEvents, IDesiredSizeProvider, IContentsBoundsProvider, IChildRaiseable
	{
		#region Fields

		/// <summary>
		/// Readonly, so these three providers stay the same instances for the object's lifetime;
		/// only their contents can change.
		/// </summary>
		private readonly SimpleRectProvider _clipRect;
		private readonly SimpleRectProvider _clientRect;
		private readonly SimpleRectProvider _offsetClientRect;
		private IDisposable _dataBinder;

		/// <summary>
		/// Width and height have separate refresh flags, so each axis can be marked for
		/// recomputation on its own; both start true, so the default zero size begins marked for
		/// refresh.
		/// </summary>
		private Vector2D _desiredSize;
		private bool _needsRefreshDesiredWidth = true;
		private bool _needsRefreshDesiredHeight = true;
		private Rect _contentsBounds;
		private bool _needsRefreshContentsBounds = true;

		private bool _widgetInputActive;
		private bool _widgetRenderingActive;
		private bool _isProcessingMouseStayed;
		private bool _hasQueuedMouseLeft;
		private bool _suppressChildRectChanged;

		private IRectProvider p_rectProvider;
		private Borders p_clipPadding;
		private Borders p_borderPadding;
		private bool p_cullChildren;
		private bool p_clipChildren;
		private IValueProvider<Vector2D> p_offsetProvider;

		/// <summary>
		/// One delegate field per event, holding that event's combined handlers; null until a
		/// handler is stored.
		/// </summary>
		private EventHandler<EventArgs> e_inputActivated;
		private EventHandler<EventArgs> e_inputDeactivated;
		private EventHandler<EventArgs> e_renderingActivated;
		private EventHandler<EventArgs> e_renderingDeactivated;
		private EventHandler<EventArgs> e_beforeDraw;
		private EventHandler<EventArgs> e_beforeDrawDescendents;
		private EventHandler<EventArgs> e_afterDraw;
		private EventHandler<EventArgs> e_afterDrawDescendents;
		private EventHandler<EventArgs> e_beforeInput;
		private EventHandler<EventArgs> e_beforeInputDescendents;
		private EventHandler<EventArgs> e_afterInput;
		private EventHandler<EventArgs> e_afterInputDescendents;
		private EventHandler<EventArgs> e_desiredScreenWidthPotentiallyChanged;
		private EventHandler<EventArgs> e_desiredScreenHeightPotentiallyChanged;
		private EventHandler<EventArgs> e_contentsBoundsPotentiallyChanged;

		#endregion

		#region Properties

		/// <summary>The children that are currently drawn (not culled, not inactive), in draw order.</summary>
		public ReadOnlyCollection<TChild> VisibleChildren { get; private set; }

		/// <summary>If true, a child that must draw while inactive makes the owning widget draw too.</summary>
		public bool ChildrenForceParentRendering { get; set; }

		/// <summary>True while the mouse is inside the clip rect.</summary>
		public bool IsMouseOver { get; private set; }

		#endregion

		#region Nested types

		private partial class ChildInfo
		{
			/// <summary>
			/// Readonly: a ChildInfo keeps the same child and render node for its whole life, while
			/// IsInVisibleChildrenList can change.
			/// </summary>
			public readonly TChild Child;
			public readonly InternalNode RenderNodeToggle;
			public bool IsInVisibleChildrenList;
		}

		#endregion
	}
}
