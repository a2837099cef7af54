namespace Halfling.Application {
	/// <summary>
	/// Class which can be inherited from to be an applications singular or one of many states.
	/// </summary>
	public class AppState : IAppState {

		//Explicit interface implementations
		bool IAppState.KeepInLimbo => KeepInLimbo();
		bool IAppState.AlwaysUpdate => AlwaysUpdate();
		void IAppState.Pushed() { Pushed(); }
		void IAppState.Popped() { Popped(); }
		void IAppState.PushedDelayed() { PushedDelayed(); }
		void IAppState.PoppedDelayed() { PoppedDelayed(); }
		void IAppState.ActivatedDelayed() { ActivatedDelayed(); }
		void IAppState.DeactivatedDelayed() { DeactivatedDelayed(); }
		void IAppState.Input(StateMethodInvoker inputParent) { Input(inputParent); }
		void IAppState.Draw(StateMethodInvoker drawParent) { Draw(drawParent); }
		void IAppState.Update(StateMethodInvoker updateParent) { Update(updateParent); }
		string IAppState.GetDebugText(DebugTextInvoker getParentDebugText) { return GetDebugText(getParentDebugText); }
		//End of explicit interface implementations

		/// <summary>
		/// Called internally by the App when the state is pushed onto the appstate stack.
		/// </summary>
		protected virtual void Pushed() { }

		/// <summary>
		/// Called internally by the App when the state is popped off the appstate stack.
		/// </summary>
		protected virtual void Popped() { }

		/// <summary>
		/// Called internally when a frame has passed AFTER the state was pushed.
		/// </summary>
		protected virtual void PushedDelayed() { }

		/// <summary>
		/// Called internally when a frame has passed AFTER the state was popped.
		/// </summary>
		protected virtual void PoppedDelayed() { }

		/// <summary>
		/// Called internally when the state has become the top of the state stack AND has been given delay.
		/// </summary>
		protected virtual void ActivatedDelayed() { }

		/// <summary>
		/// Called when the state is no longer the top of the state stack AND has been given delay.
		/// </summary>
		protected virtual void DeactivatedDelayed() { }

		/// <summary>
		/// Called internally when this appstate receives input events.
		/// </summary>
		/// <param name="inputParent">Input parent.</param>
		protected virtual void Input(StateMethodInvoker inputParent) { }

		/// <summary>
		/// Called internally when this appstate should draw main app content.
		/// </summary>
		/// <param name="drawParent">Draw parent.</param>
		protected virtual void Draw(StateMethodInvoker drawParent) { }

		/// <summary>
		/// Called internally when the app or some parent state is ready for this state to update.
		/// </summary>
		/// <param name="updateParent">Update parent.</param>
		protected virtual void Update(StateMethodInvoker updateParent) { }

		/// <summary>
		/// Gets the entirety of this state's debug text. This is called when this state is displaying debug text.
		/// You should include a call to the parent (getParentDebugText) in this method in order for the entirety of the states debug text to be visible.
		/// </summary>
		/// <returns>The debug text.</returns>
		/// <param name="getParentDebugText">Get parent debug text.</param>
		protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) { return null; }

		/// <summary>
		/// Internally called to determine if this state should be kept in limbo when popped off the state stack.
		/// </summary>
		/// <returns><c>true</c> if this instance keep in limbo; otherwise, <c>false</c>.</returns>
		protected virtual bool KeepInLimbo() { return false; }

		/// <summary>
		/// Internally called to see if this state should be updated even if it isn't the top of the state stack, or hasn't been given delay.
		/// </summary>
		/// <returns><c>true</c> if this instance always update; otherwise, <c>false</c>.</returns>
		protected virtual bool AlwaysUpdate() { return false; }
	}
}
