using System;
using System.Collections.Generic;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.DragAndDrop;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.ToolTips;

namespace Halfling.Gui
{
	// The state of a GuiRoot and the IGuiRoot members that the other half doesn't hold.
	public partial class GuiRoot<TRoot>
	{
		#region Fields

		private readonly SimpleWidgetStatus _widgetStatus;
		private readonly RenderTreeRoot _renderTree;
		private readonly MinQueue<CallbackWrapper<GuiRootCallback>> _preDrawCallbacks;
		private readonly MinQueue<CallbackWrapper<GuiRootCallback>> _preInputCallbacks;
		private readonly MinQueue<CallbackWrapper<GuiRootCallback>> _preInputOrDrawCallbacks;
		private readonly List<IChildWidget> _dropTargets;
		private readonly List<IChildWidget> _dropTargetsCopy;
		private readonly ScaledRectProvider _scaledRectProvider;

		private IRectProvider p_boundsProvider;
		private TRoot p_rootWidget;
		private bool p_overrideUIScale;
		private float p_uiScale;
		private float p_inverseUIScale;
		private Matrix p_uiToPixelMatrix;
		private Matrix p_pixelToUIMatrix;

		private EventHandler<EventArgs> e_beforeDrawDescendents;
		private EventHandler<EventArgs> e_afterDrawDescendents;
		private EventHandler<EventArgs> e_beforeInputDescendents;
		private EventHandler<EventArgs> e_afterInputDescendents;
		private EventHandler<EventArgs> e_outputRetrievable;

		#endregion

		#region Events

		public event EventHandler<DragAndDropEventArgs> DragAndDropStarted;
		public event EventHandler<DragAndDropEventArgs> DragAndDropMoved;
		public event EventHandler<DragAndDropEventArgs> DragAndDropEnded;

		/// <summary>Raised when a drag and drop ends on a target.</summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropCompleted;

		/// <summary>Raised when a drag and drop ends without a target.</summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropCanceled;

		#endregion

		#region Properties

		/// <summary>If true, Draw() clears the render target first.</summary>
		public bool AutoClear { get; set; }

		/// <summary>True if the GUI took the mouse during the last Input().</summary>
		public bool Reacted { get; private set; }

		/// <summary>The mouse location in UI units, as of the last Input().</summary>
		public Vector2D UIMouseLocation { get; private set; }

		/// <summary>Audio group for the sounds of this GUI (null: <see cref="GuiRoot.GlobalDefaultAudioGroup"/>).</summary>
		public AudioGroup DefaultAudioGroup { get; set; }

		/// <summary>An input filter that should apply while this GUI handles input.</summary>
		public object InputFilter { get; set; }

		/// <summary>Where the tool tips of the widgets of this GUI are shown, unless a widget names its own display.</summary>
		public IToolTipDisplay ToolTipDisplay { get; set; }

		IToolTipDisplay IWidgetParent.ToolTipDisplay
		{
			get { return ToolTipDisplay; }
		}

		#endregion

		#region Methods

		/// <summary>All widgets under a UI point, front-most first (drop targets before the root widget).</summary>
		public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
		{
			for (int i = _dropTargets.Count - 1; i >= 0; i--)
			{
				IChildWidget target = _dropTargets[i];
				foreach (Widget w in target.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
				{
					yield return w;
				}
				if (frontOccludesBack && target.IsActive && target.ScreenRect.Contains(uiPoint)) yield break;
			}

			if (p_rootWidget != null)
			{
				foreach (Widget w in p_rootWidget.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
				{
					yield return w;
				}
			}
		}

		public void OnDragAndDropStarted(Widget source, Widget target, object data)
		{
			DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		public void OnDragAndDropMoved(Widget source, Widget target, object data)
		{
			DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		public void OnDragAndDropCompleted(Widget source, Widget target, object data)
		{
			DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		public void OnDragAndDropCanceled(Widget source, object data)
		{
			DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(source, null, data));
		}

		public void OnDragAndDropEnded(Widget source, Widget target, object data)
		{
			DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		#endregion

		#region Nested types

		private partial struct CallbackWrapper<T> : IComparable<CallbackWrapper<T>>
		{
			public T Callback;
			public int CallOrder;
		}

		#endregion
	}

	public partial class GuiRoot
	{
		/// <summary>Audio group for GUI sounds when a GUI root has none of its own.</summary>
		public static AudioGroup GlobalDefaultAudioGroup { get; set; }
	}
}
