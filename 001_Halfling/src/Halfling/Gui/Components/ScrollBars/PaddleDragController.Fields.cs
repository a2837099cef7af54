/*
 * Fields of the paddle drag controller: the modifiable value, the paddle's rect controller, the
 * drag button and its input state, whether a drag is under way, and a drag offset.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Values;
using Halfling.Input;

namespace Halfling.Gui.Components.ScrollBars
{
	public partial class PaddleDragController : IInputStateProvider
	{
		#region Fields

		private IModifiableValueProvider<float> p_valueProvider;
		private PaddleRectController p_rectController;
		private IInputButton p_mouseButton;
		private InputState p_inputState;
		private bool _isDragging;
		private Vector2D _paddleRelativeDragOffset;

		#endregion
	}
}
