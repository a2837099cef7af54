namespace Halfling.Application
{
	public interface IAppState
	{
		/// <summary>
		/// Called when the state is pushed onto the state stack.
		/// </summary>
		void Pushed();

		/// <summary>
		/// Called when the state is popped from the state stack.
		/// </summary>
		void Popped();

		/// <summary>
		/// Called at the end of the frame in which the state was pushed.
		/// </summary>
		void PushedDelayed();

		/// <summary>
		/// Called at the end of the frame in which the state was popped.
		/// </summary>
		void PoppedDelayed();

		/// <summary>
		/// Called when the state has been selected as the current state to receive input and draw.
		/// </summary>
		void ActivatedDelayed();

		/// <summary>
		/// Called when the state is no longer the current state to receive input or draw.
		/// </summary>
		void DeactivatedDelayed();

		/// <summary>
		/// Whether a popped state stays in limbo (still receiving input, updates and draws) until this turns false.
		/// </summary>
		bool KeepInLimbo { get; }

		/// <summary>
		/// Whether the state is updated even when a state above it does not call its parent's update.
		/// </summary>
		bool AlwaysUpdate { get; }

		void Input(StateMethodInvoker inputParent);

		void Draw(StateMethodInvoker drawParent);

		void Update(StateMethodInvoker updateParent);

		string GetDebugText(DebugTextInvoker getParentDebugText);
	}

	public delegate string DebugTextInvoker();

	public delegate void RequestExitInvoker(ref bool cancel);

	public delegate void StateMethodInvoker();
}
