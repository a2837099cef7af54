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
		/// Called when the state has been selected as the current state to receive input and draw.
		/// </summary>
		void Activated();

		/// <summary>
		/// Called when the state is no longer the current state to receive input or draw.
		/// </summary>
		void Deactivated();

		void Input(StateMethodInvoker inputParent);

		void Draw(StateMethodInvoker drawParent);

		void Update(StateMethodInvoker updateParent);

		string GetDebugText(DebugTextInvoker getParentDebugText);
	}

	public delegate string DebugTextInvoker();

	public delegate void RequestExitInvoker(ref bool cancel);

	public delegate void StateMethodInvoker();
}
