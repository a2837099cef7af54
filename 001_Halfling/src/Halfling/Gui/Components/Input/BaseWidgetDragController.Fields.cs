using Halfling.Geometry;
using Halfling.Input;
using Halfling.Windows;

namespace Halfling.Gui.Components.Input
{
	public partial class BaseWidgetDragController
	{
		#region Fields

		private InputState p_inputState;
		private IInputButton p_mouseButton;
		private bool _isDragging;
		private Vector2D _dragCursorStartLoc;

		#endregion

		#region Properties

		/// <summary>
		/// The cursor shown while the mouse is over the widget or dragging it; the current cursor is kept when null.
		/// </summary>
		public Cursor DragCursor { get; set; }

		#endregion
	}
}
