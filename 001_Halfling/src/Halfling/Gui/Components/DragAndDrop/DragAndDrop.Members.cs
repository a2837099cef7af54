using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.DragAndDrop
{
	// State and settings of the drag source and drop target whose members are in Widgets/Components/DragAndDrop/*.cs.

	public partial class WidgetDragAndDropSource
	{
		private DragAndDropState p_dndState;
		private IInputButton p_mouseButton;
		private bool _isPreDragging;
		private Vector2D _dragCursorStartLoc;
		private Vector2D _dragCursorPrevLoc;
		private Color _originalColorScale;

		/// <summary>What is dragged (given to the target and the drag-and-drop events).</summary>
		public object Data { get; set; }

		/// <summary>Multiplied into the source widget's color while it is dragged.</summary>
		[Serialize(Optional = true)]
		public Color ColorScaleWhileDragging { get; set; } = Color.White;

		/// <summary>UI units the mouse must move with the button down before a drag starts.</summary>
		[Serialize(Optional = true)]
		public float DragThreshold { get; set; } = 4;

		/// <summary>A widget shown under the mouse while dragging (null: none).</summary>
		public Widget DragWidget { get; set; }

		/// <summary>True while a drag is in progress.</summary>
		public bool IsDragging { get; private set; }

		/// <summary>Played when the dragged thing is dropped (null: none).</summary>
		[Serialize(Optional = true)]
		public Sound DropSound { get; set; }

		/// <summary>Audio group of the drop sound (null: the GUI root's).</summary>
		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}

	public partial class WidgetDragAndDropTarget
	{
		private DragAndDropState p_dndState;

		/// <summary>Decides whether this target takes a drag (null: takes everything).</summary>
		public DragAndDropCondition DropCondition { get; set; }

		/// <summary>Played when something is dropped on this target (null: none).</summary>
		[Serialize(Optional = true)]
		public Sound DropSound { get; set; }

		/// <summary>Audio group of the drop sound (null: the GUI root's).</summary>
		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}
}
