/*
 * Holds the state behind WidgetSingleChild's status, frame-event and desired-size interfaces. It
 * has one client rect provider created once, a cached desired size whose per-axis refresh flags
 * start true, activity and mouse-tracking flags, backing fields for the child and rect provider,
 * and one handler field per event. ChildEventArgs exposes the child an event concerns, settable
 * only within its own class.
 */
using System;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;

namespace Halfling.Gui.Components.Children
{
	// The interfaces WidgetSingleChild implements explicitly, and its state
	// (members are in Gui/Components/Children/WidgetSingleChild.cs).
	public partial class WidgetSingleChild<TChild> : IWidgetStatus, IFrameEvents, IDesiredSizeProvider
	{
		#region Fields

		private readonly SimpleRectProvider _clientRect;
		/// <summary>
		/// Unlike WidgetChildren, there is no clip rect or contents-bounds cache here; the desired
		/// size is the only cached layout value.
		/// </summary>
		private Vector2D _desiredSize;
		private bool _needsRefreshDesiredWidth = true;
		private bool _needsRefreshDesiredHeight = true;
		private bool _isMouseOver;
		private bool _isProcessingMouseStayed;
		private bool _hasQueuedMouseLeft;
		private bool _suppressChildRectChanged;
		private bool _widgetInputActive;
		private bool _widgetRenderingActive;

		/// <summary>
		/// p_ fields back settable properties; the child starts as default(TChild) until it is set.
		/// </summary>
		private TChild p_child;
		private IRectProvider p_rectProvider;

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

		#endregion
	}

	public partial class ChildEventArgs<TChild>
	{
		/// <summary>The child the event is about.</summary>
		public TChild Child { get; private set; }
	}
}
