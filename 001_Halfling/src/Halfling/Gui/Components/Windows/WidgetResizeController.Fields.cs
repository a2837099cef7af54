using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Windows;

namespace Halfling.Gui.Components.Windows
{
	public partial class WidgetResizeController
	{
		#region Fields

		private IRectProvider p_outerRectProvider;
		private IRectProvider p_innerRectProvider;
		private IInputButton p_mouseButton;
		private DragEdges _dragEdges;
		private Vector2D _dragCursorStartLoc;
		private Rect _dragWidgetStartRect;

		#endregion

		#region Properties

		/// <summary>
		/// The edges the user may drag.
		/// </summary>
		[Serialize(Optional = true)]
		public DragEdges AllowedEdges { get; set; } = DragEdges.All;

		/// <summary>
		/// Width / height kept while resizing; 0 resizes freely.
		/// </summary>
		[Serialize(Optional = true)]
		public float ForceAspectRatio { get; set; }

		[Serialize(Optional = true)]
		public Vector2D MinSize { get; set; } = Vector2D.Zero;

		[Serialize(Optional = true)]
		public Vector2D MaxSize { get; set; } = new Vector2D(float.MaxValue, float.MaxValue);

		/// <summary>
		/// When set, the resized widget is kept inside this provider's screen rect.
		/// </summary>
		public IRectProvider BoundsProvider { get; set; }

		/// <summary>
		/// The widget that is resized; the widget this component is attached to when null.
		/// </summary>
		public Widget ResizeTarget { get; set; }

		public Cursor ResizeLeftCursor { get; set; }
		public Cursor ResizeRightCursor { get; set; }
		public Cursor ResizeTopCursor { get; set; }
		public Cursor ResizeBottomCursor { get; set; }
		public Cursor ResizeTopLeftCursor { get; set; }
		public Cursor ResizeTopRightCursor { get; set; }
		public Cursor ResizeBottomLeftCursor { get; set; }
		public Cursor ResizeBottomRightCursor { get; set; }

		#endregion

		#region Ctors

		/// <summary>
		/// The edges are grabbed between the outer rect and the inner rect (e.g. a widget and its nine slice's center).
		/// </summary>
		public WidgetResizeController(IRectProvider outerRectProvider, IRectProvider innerRectProvider, Widget resizeTarget = null)
		{
			OuterRectProvider = outerRectProvider;
			InnerRectProvider = innerRectProvider;
			ResizeTarget = resizeTarget;
			p_mouseButton = Widget.GlobalDefaultInteractionButton;
		}

		#endregion

		private partial struct Edges
		{
			public float Left;
			public float Right;
			public float Top;
			public float Bottom;
		}
	}
}
