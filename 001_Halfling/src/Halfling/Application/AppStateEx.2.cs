/*
 * Adapts a state to IAppState by forwarding each interface call to a protected virtual hook that
 * subclasses override. Around the Input, Draw, Update and fixed-update hooks it increments a pair
 * of counting task managers, one just before the hook and one just after. Tasks from the UntilX
 * and UntilAfterX methods therefore belong to those two points in each phase. Update also drives a
 * FixedUpdater, whose fixed steps run before the update tasks and the Update hook.
 */
using Halfling.Async;
using Halfling.Timing;
using System.Threading.Tasks;

namespace Halfling.Application
{
    public partial class AppStateEx : IAppState
    {
        #region Constructors

        /// <summary>
        /// The default interval of 0.016666 seconds is about 1/60 s. It is cast to Time for the
        /// FixedUpdater.
        /// </summary>
        public AppStateEx(float fixedUpdateIntervalSeconds = 0.016666f)
        {
            _inputTasks = new CountingIntTaskManager<object>();
            _afterInputTasks = new CountingIntTaskManager<object>();
            _drawTasks = new CountingIntTaskManager<object>();
            _afterDrawTasks = new CountingIntTaskManager<object>();
            _updateTasks = new CountingIntTaskManager<object>();
            _afterUpdateTasks = new CountingIntTaskManager<object>();
            _fixedUpdateTasks = new CountingIntTaskManager<object>();
            _afterFixedUpdateTasks = new CountingIntTaskManager<object>();
            FixedUpdater = new FixedUpdater((Time)fixedUpdateIntervalSeconds);
            // Stores the method group in a delegate field once, so each Update call reuses one
            // delegate instead of building a new one per frame.
            _handleFixedUpdate = HandleFixedUpdate;
        }

        #endregion Constructors

        #region Tasks

        /// <summary>
        /// The count goes to the manager unchanged. This manager is incremented just before the
        /// Input hook runs, and UntilAfterInput's manager just after it.
        /// </summary>
        public Task UntilInput(int count = 1)
            => _inputTasks.CreateTask(count);
        public Task UntilAfterInput(int count = 1)
            => _afterInputTasks.CreateTask(count);

        public Task UntilDraw(int count = 1)
            => _drawTasks.CreateTask(count);
        public Task UntilAfterDraw(int count = 1)
            => _afterDrawTasks.CreateTask(count);

        public Task UntilUpdate(int count = 1)
            => _updateTasks.CreateTask(count);
        public Task UntilAfterUpdate(int count = 1)
            => _afterUpdateTasks.CreateTask(count);

        public Task UntilFixedUpdate(int count = 1)
            => _fixedUpdateTasks.CreateTask(count);
        public Task UntilAfterFixedUpdate(int count = 1)
            => _afterFixedUpdateTasks.CreateTask(count);

        #endregion Tasks

        #region IAppState Implementation

        bool IAppState.KeepInLimbo => KeepInLimbo();

        void IAppState.Pushed() => Pushed();
        void IAppState.Popped() => Popped();

        void IAppState.Activated() => Activated();
        void IAppState.Deactivated() => Deactivated();

        void IAppState.Input(StateMethodInvoker inputParent)
        {
            // The order is: increment the pre-hook manager, run the hook, then increment the
            // post-hook manager. Code awaiting the "after" task sees the hook's effects.
            _inputTasks.Increment(state: null);
            Input(inputParent);
            _afterInputTasks.Increment(state: null);
        }
        void IAppState.Draw(StateMethodInvoker drawParent)
        {
            _drawTasks.Increment(state: null);
            Draw(drawParent);
            _afterDrawTasks.Increment(state: null);
        }

        void IAppState.Update(StateMethodInvoker updateParent)
        {
            // Fixed steps come first, ahead of the update-phase tasks and the Update hook.
            FixedUpdater.Update(_handleFixedUpdate);
            _updateTasks.Increment(state: null);
            Update(updateParent);
            _afterUpdateTasks.Increment(state: null);
        }

        string IAppState.GetDebugText(DebugTextInvoker getParentDebugText) => GetDebugText(getParentDebugText);

        /// <summary>
        /// Follows the same before/hook/after order for each fixed step the FixedUpdater invokes.
        /// </summary>
        private void HandleFixedUpdate()
        {
            _fixedUpdateTasks.Increment(state: null);
            FixedUpdate();
            _afterFixedUpdateTasks.Increment(state: null);
        }

        #endregion IAppState Implementation

        #region Virtual Methods

        protected virtual void Pushed() { }
        protected virtual void Popped() { }

        protected virtual void Activated() { }
        protected virtual void Deactivated() { }

        protected virtual void Input(StateMethodInvoker inputParent) { }
        protected virtual void Draw(StateMethodInvoker drawParent) { }

        protected virtual void Update(StateMethodInvoker updateParent) { }
        protected virtual void FixedUpdate() { }

        /// <summary>
        /// By default the state adds no debug text and returns null.
        /// </summary>
        protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) => null;

        /// <summary>
        /// By default the state is not kept in limbo. The value is read through
        /// IAppState.KeepInLimbo.
        /// </summary>
        protected virtual bool KeepInLimbo() => false;

        #endregion Virtual Methods
    }
}
