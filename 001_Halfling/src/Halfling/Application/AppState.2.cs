/*
 * Gives app states a base that counts frame phases and lets async code wait on them. Each
 * IAppState call lands on an explicit member that raises a phase counter, runs the matching
 * protected virtual hook, then raises an after-phase counter, so subclasses override the hooks
 * without being able to skip the counting. The Until methods obtain tasks from these counter
 * queues, so a method can await passes of Input, Draw, Update or FixedUpdate.
 */
using System.Threading.Tasks;
using Halfling.Utils;
using Halfling.Timing;
using Halfling.Async;
using System.Collections.Concurrent;

namespace Halfling.Application
{
    /// <summary>
    /// A convenience base for <see cref="IAppState"/>. To reduce allocations, it's best to call the base method for most overridable methods.
    /// </summary>
    public partial class AppStateEx : IAppState
    {
        /// <summary>
        /// The default interval of 0.016666 seconds is about sixty fixed steps per second. The
        /// handler delegate is created once here so Update does not build a new delegate from the
        /// method group every frame.
        /// </summary>
        public AppStateEx(float fixedUpdateIntervalSeconds = 0.016666f)
        {
            _inputTasks = new UntilValueTaskQueue<int>();
            _afterInputTasks = new UntilValueTaskQueue<int>();
            _drawTasks = new UntilValueTaskQueue<int>();
            _afterDrawTasks = new UntilValueTaskQueue<int>();
            _updateTasks = new UntilValueTaskQueue<int>();
            _afterUpdateTasks = new UntilValueTaskQueue<int>();
            _fixedUpdateTasks = new UntilValueTaskQueue<int>();
            _afterFixedUpdateTasks = new UntilValueTaskQueue<int>();

            FixedUpdater = new FixedUpdater((Time)fixedUpdateIntervalSeconds);
            _handleFixedUpdate = HandleFixedUpdate;
        }

        /// <summary>
        /// count goes to UntilDelta on the queue whose Value rises once per pass of that phase;
        /// each After variant uses the queue raised only after the hook has returned.
        /// </summary>
        public Task UntilInput(int count = 1) => _inputTasks.UntilDelta(count);
        public Task UntilAfterInput(int count = 1) => _afterInputTasks.UntilDelta(count);
        public Task UntilDraw(int count = 1) => _drawTasks.UntilDelta(count);
        public Task UntilAfterDraw(int count = 1) => _afterDrawTasks.UntilDelta(count);
        public Task UntilUpdate(int count = 1) => _updateTasks.UntilDelta(count);
        public Task UntilAfterUpdate(int count = 1) => _afterUpdateTasks.UntilDelta(count);
        public Task UntilFixedUpdate(int count = 1) => _fixedUpdateTasks.UntilDelta(count);
        public Task UntilAfterFixedUpdate(int count = 1) => _afterFixedUpdateTasks.UntilDelta(count);

        bool IAppState.KeepInLimbo => KeepInLimbo();
        bool IAppState.AlwaysUpdate => AlwaysUpdate();
        void IAppState.Pushed() => Pushed();
        void IAppState.Popped() => Popped();
        void IAppState.PushedDelayed() => PushedDelayed();
        void IAppState.PoppedDelayed() => PoppedDelayed();
        void IAppState.ActivatedDelayed() => ActivatedDelayed();
        void IAppState.DeactivatedDelayed() => DeactivatedDelayed();

        /// <summary>
        /// The after counter is raised only if the Input hook returns normally; an exception from
        /// the hook leaves it unchanged for this pass.
        /// </summary>
        void IAppState.Input(StateMethodInvoker inputParent)
        {
            _inputTasks.Value++;
            Input(inputParent);
            _afterInputTasks.Value++;
        }
        void IAppState.Draw(StateMethodInvoker drawParent)
        {
            _drawTasks.Value++;
            Draw(drawParent);
            _afterDrawTasks.Value++;
        }
        /// <summary>
        /// Whatever fixed steps FixedUpdater.Update triggers through the handler run first, so
        /// their counters move before the Update counter rises and before the Update hook runs.
        /// </summary>
        void IAppState.Update(StateMethodInvoker updateParent)
        {
            FixedUpdater.Update(_handleFixedUpdate);
            _updateTasks.Value++;
            Update(updateParent);
            _afterUpdateTasks.Value++;
        }

        string IAppState.GetDebugText(DebugTextInvoker getParentDebugText) => GetDebugText(getParentDebugText);

        private void HandleFixedUpdate()
        {
            _fixedUpdateTasks.Value++;
            FixedUpdate();
            _afterFixedUpdateTasks.Value++;
        }

        /// <summary>
        /// The hooks are empty by default, so a subclass overrides only those it needs; KeepInLimbo
        /// and AlwaysUpdate below default to false and GetDebugText to null.
        /// </summary>
        protected virtual void Pushed() { }
        protected virtual void Popped() { }
        protected virtual void PushedDelayed() { }
        protected virtual void PoppedDelayed() { }
        protected virtual void ActivatedDelayed() { }
        protected virtual void DeactivatedDelayed() { }
        protected virtual void Input(StateMethodInvoker inputParent) { }
        protected virtual void Draw(StateMethodInvoker drawParent) { }
        protected virtual void Update(StateMethodInvoker updateParent) { }
        protected virtual void FixedUpdate() { }

        protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) => null;

        protected virtual bool KeepInLimbo() => false;
        protected virtual bool AlwaysUpdate() => false;
    }
}
