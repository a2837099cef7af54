/*
 * Forwards input, draw, update and debug text to the state beneath, so lower states keep running
 * underneath this one.
 */
namespace Halfling.Application
{
	public class TransparentState : State
	{
		protected override void Input(StateMethodInvoker inputParent)
		{
			inputParent();
		}

		protected override void Draw(StateMethodInvoker drawParent)
		{
			drawParent();
		}

		protected override void Update(StateMethodInvoker updateParent)
		{
			updateParent();
		}

		protected override string GetDebugText(DebugTextInvoker getParentDebugText)
		{
			return getParentDebugText();
		}
	}
}
