/*
 * Turns the IAppState callbacks into overridable virtual hooks and lets async code await points in
 * the frame loop. Input, Draw, Update and each fixed step follow the same pattern: bump a "before"
 * counter, run the hook, then bump an "after" counter, so awaited tasks resume on either side of
 * the hook. Update first drives the FixedUpdater, so any fixed steps and their counters happen
 * before that frame's update counters. Activation and deactivation come from the delayed
 * callbacks, while the delayed push and pop do nothing.
 */
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Timing;

namespace Halfling.Application
{
	/// <summary>Extended app state object</summary>
	/// <seealso cref="IAppState" />
	public class AppStateEx : IAppState
	{
		public FixedUpdater FixedUpdater { get; }
		private readonly System.Action _handleFixedUpdate;

		/// <summary>
		/// The default interval is about 1/60 s, which gives roughly 60 fixed steps per second.
		/// </summary>
		public AppStateEx(float fixedUpdateIntervalSeconds = 0.016666f)
		{
			FixedUpdater = new FixedUpdater((Time) fixedUpdateIntervalSeconds);
			// The method group is converted to a delegate once here, so Update does not create a
			// new delegate every frame.
			_handleFixedUpdate = HandleFixedUpdate;
		}

		/// <summary>
		/// Each manager counts one phase from construction onward; its tasks wait for that counter
		/// to reach a target.
		/// </summary>
		private readonly CountingIntTaskManager<object> _inputTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterInputTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _drawTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterDrawTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _updateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterUpdateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _fixedUpdateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterFixedUpdateTasks = new CountingIntTaskManager<object>();

		/// <summary>
		/// Targets are relative to the calls made so far. For example, UntilInput(2) completes at
		/// the start of the second Input call after the request, just before the Input hook runs.
		/// </summary>
		public Task UntilInput(int count = 1) => _inputTasks.CreateTask(count);
		public Task UntilAfterInput(int count = 1) => _afterInputTasks.CreateTask(count);
		public Task UntilDraw(int count = 1) => _drawTasks.CreateTask(count);
		public Task UntilAfterDraw(int count = 1) => _afterDrawTasks.CreateTask(count);
		public Task UntilUpdate(int count = 1) => _updateTasks.CreateTask(count);
		public Task UntilAfterUpdate(int count = 1) => _afterUpdateTasks.CreateTask(count);
		public Task UntilFixedUpdate(int count = 1) => _fixedUpdateTasks.CreateTask(count);
		public Task UntilAfterFixedUpdate(int count = 1) => _afterFixedUpdateTasks.CreateTask(count);

		void IAppState.Pushed() => Pushed();
		void IAppState.Popped() => Popped();
		void IAppState.PushedDelayed() { }
		void IAppState.PoppedDelayed() { }
		void IAppState.ActivatedDelayed() => Activated();
		void IAppState.DeactivatedDelayed() => Deactivated();
		bool IAppState.KeepInLimbo => false;
		bool IAppState.AlwaysUpdate => false;

		void IAppState.Input(StateMethodInvoker inputParent)
		{
			_inputTasks.Increment();
			Input(inputParent);
			_afterInputTasks.Increment();
		}
		void IAppState.Draw(StateMethodInvoker drawParent)
		{
			_drawTasks.Increment();
			Draw(drawParent);
			_afterDrawTasks.Increment();
		}
		void IAppState.Update(StateMethodInvoker updateParent)
		{
			// This runs first, so awaiters of the fixed phases complete before awaiters of
			// UntilUpdate in the same frame.
			FixedUpdater.Update(_handleFixedUpdate);
			_updateTasks.Increment();
			Update(updateParent);
			_afterUpdateTasks.Increment();
		}
		string IAppState.GetDebugText(DebugTextInvoker getParentDebugText) => GetDebugText(getParentDebugText);

		private void HandleFixedUpdate()
		{
			_fixedUpdateTasks.Increment();
			FixedUpdate();
			_afterFixedUpdateTasks.Increment();
		}

		protected virtual void Pushed() { }
		protected virtual void Popped() { }
		protected virtual void Activated() { }
		protected virtual void Deactivated() { }
		protected virtual void Input(StateMethodInvoker inputParent) { }
		protected virtual void Draw(StateMethodInvoker drawParent) { }
		protected virtual void Update(StateMethodInvoker updateParent) { }
		protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) => null;
		protected virtual void FixedUpdate() { }
	}
}
