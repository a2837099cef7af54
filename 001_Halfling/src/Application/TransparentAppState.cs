namespace Halfling.Application {
	/// <summary>
	/// A utility appstate. When pushed after an App or TransparentAppState, it allows for input. draw, and updates to pass through it to the next state.
	/// </summary>
	public class TransparentAppState : AppState {

		protected override void Input(StateMethodInvoker inputParent) {
			inputParent.Invoke();
		}

		protected override void Draw(StateMethodInvoker drawParent) {
			drawParent.Invoke();
		}

		protected override void Update(StateMethodInvoker updateParent) {
			updateParent.Invoke();
		}

		protected override string GetDebugText(DebugTextInvoker getParentDebugText) {
			return getParentDebugText.Invoke();
		}
	}
}
