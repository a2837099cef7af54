using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Halfling.Developer.Profiling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Logging;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling.Application {
    /// <summary>
    /// Controls the core game loop.
    /// </summary>
    /// <remarks>
    /// The <see cref="Director"/> is the root class for acquiring control of the rendering loop.
    /// It acts as a stack of <see cref="IAppState"/>s, and calls <see cref="IAppState"/> classes varying methods that drive the game loop.
    /// The <see cref="Director"/> assumes that it has control -- all others should not attempt to start rendering,
    /// use the main thread, or use delays, waits or sleeps since that may clash with threading and state updating
    /// that is driving the game loop.
    /// </remarks>
    public partial class Director {
        private partial class StateWrapper {
            public StateWrapper(IAppState state, PopTaskMode popTaskMode) {
                CompletionSource = new TaskCompletionSource<object>();
                AppState = state;
                PopTaskMode = popTaskMode;
            }

            public bool EnteredStack;
        }

        /// <summary>
        /// Occurs when debug text is being drawn to the screen.
        /// </summary>
        public event EventHandler<DebugTextEventArgs> RetrievingDebugText;

        /// <summary>
        /// Occurs when the update call is starting.
        /// </summary>
        public event EventHandler<EventArgs> UpdateStarting;

        /// <summary>
        /// Occurs when the update call has ended.
        /// </summary>
		public event EventHandler<EventArgs> UpdateEnded;

        /// <summary>
        /// Occurs when the input call is starting.
        /// </summary>
		public event EventHandler<EventArgs> InputStarting;

        /// <summary>
        /// Occurs when the input call has ended.
        /// </summary>
		public event EventHandler<EventArgs> InputEnded;

        /// <summary>
        /// Occurs when the draw call is starting.
        /// </summary>
        /// <remarks>
        /// This occurs before any <see cref="IAppState"/>s are drawn.
        /// </remarks>
		public event EventHandler<EventArgs> DrawStarting;

        /// <summary>
        /// Occurs when the draw call has ended.
        /// </summary>
        /// <remarks>
        /// This occurs after all <see cref="IAppState"/>s have been drawn.
        /// </remarks>
		public event EventHandler<EventArgs> DrawEnded;

        /// <summary>
        /// Occurs when the program has requested to exit.
        /// </summary>
        /// <remarks>
        /// This event is triggered when the window is closing.
        /// If no handler cancels the event, the <see cref="Director"/>
        /// calls <see cref="Exit"/>.
        /// </remarks>
		public event EventHandler<CancelEventArgs> ExitRequested;


        #region State/State properties

        /// <summary>
        /// Gets the number of states in the state stack.
        /// </summary>
        /// <value>The number of states in the state stack.</value>
        public int StateCount {
            get {
                return this._stateStack.Count;
            }
        }

        /// <summary>
        /// Enumerates the all states in the stack, starting from
        /// the top to the bottom.
        /// </summary>
        public IEnumerable<IAppState> States {
            get {
                foreach (StateWrapper stateWrapper in this._stateStack)
                {
                    yield return stateWrapper.AppState;
                }
                yield break;
            }
        }

        /// <summary>
        /// Gets the number of states in the developer state stack.
        /// </summary>
        /// <value>The number of states in the developer state stack.</value>
        /// <remarks>
        /// The developer state stack is drawn first so it is always on top.
        /// Use it for debugging overlays, statistics, etc...
        /// </remarks>
        public int DevStateCount {
            get {
                return this._devStateStack.Count;
            }
        }

        /// <summary>
        /// Enumerates the all developer states in the developer stack, starting from
        /// the top to the bottom.
        /// </summary>
        public IEnumerable<IAppState> DevStates {
            get {
                foreach (StateWrapper stateWrapper in this._devStateStack)
                {
                    yield return stateWrapper.AppState;
                }
                yield break;
            }
        }
        #endregion
        #region Public properties
        private DebugMode p_debugMode = DebugMode.None;

        /// <summary>
        /// Gets or sets the debug mode.
        /// </summary>
        /// <value>The debug mode.</value>
        /// <exception cref="InvalidEnumArgumentException">The specified debug mode is not valid.</exception>
        public DebugMode DebugMode {
            get {
                return this.p_debugMode;
            }
            set {
                if (!Enum.IsDefined(typeof(DebugMode), value)) {
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(DebugMode));
                }
                this.p_debugMode = value;
            }
        }

        private GameLoopOrder p_gameLoopOrder = GameLoopOrder.InputUpdateDrawPresent;

        /// <summary>
        /// Gets or sets the order of calls within the game loop.
        /// </summary>
        /// <value>The order that the calls are made in the game loop.</value>
        /// <remarks>
        /// The first letter describes the <see cref="IAppState.Input()"/>, followed
        /// by <see cref="IAppState.Update()"/>, and then the <see cref="IAppState.Draw()"/>
        /// call. The Present call is always the last call in the
        /// game loop.
        /// </remarks>
        /// <exception cref="InvalidEnumArgumentException">The specified game loop order is not valid.</exception>
        public GameLoopOrder GameLoopOrder {
            get {
                return this.p_gameLoopOrder;
            }
            set {
                if (!Enum.IsDefined(typeof(GameLoopOrder), value)) {
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(GameLoopOrder));
                }
                this.p_gameLoopOrder = value;
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Director"/> class.
        /// </summary>
        public Director() {
            this._fpsClock = new HighResClock();
            this._stateStack = new Stack<StateWrapper>();
            this._devStateStack = new Stack<StateWrapper>();
            this._curStateStack = new Stack<StateWrapper>();
            this._limboStates = new List<StateWrapper>();
            this.SynchronizationContext = new QueueingSyncContext();

            this._callUpdate = this.CallUpdate;
            this._callInput = this.CallInput;
            this._callDraw = this.CallDraw;

            App.Window.Minimized += this.OnWindowLostFocus;
            App.Window.Restored += this.OnWindowGainedFocus;
            App.Window.Closing += this.OnRequestExit;
            App.Window.Closed += this.OnExit;
            App.Window.Activated += this.OnWindowGainedFocus;
            App.Window.Deactivated += this.OnWindowLostFocus;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the run iterator.
        /// </summary>
        /// <returns>The run iterator.</returns>
        public IEnumerable<ApplicationMainIterationResult> GetRunIterator() {
            if (this._stateStack.Count == 0) {
                throw new InvalidOperationException("No state was specified.");
            }

            this.MainThread = Thread.CurrentThread;
            var syncContext = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(this.SynchronizationContext);

            this._stateChanged = true;
            this.Paused = false;
            this.FrameCount = 0;
            var frames = 0;
            var frameTime = Time.Zero;
            var lastTime = Time.Zero;
            while (!this.IsExiting && this._stateStack.Count > 0) {
                while (EnableFrameStepMode) {
                    if (this._frameStepInput == null) {
                        this._frameStepInput = App.Platform.CreateInputManager(App.Window);
                    }

                    this._frameStepInput.Poll();
                    if (this._frameStepInput.Keyboard.HotkeyPressed(ViKey.TildeBacktick)) {
                        break;
                    }
                    if (this._frameStepInput.Keyboard.HotkeyPressed(ViKey.Shift, ViKey.TildeBacktick)) {
                        EnableFrameStepMode = false;
                        break;
                    }
                    Thread.Sleep(0);
                    yield return new ApplicationMainIterationResult { DontPresent = true };
                }

                Profiler.BeginFrame();
                Profiler.BeginSample("Pre-Frame", Color.White);

                this.UpdateStates();

                if (App.Clock != null) {
                    Profiler.BeginSample("Poll Clock");
                    App.Clock.Poll();
                    Profiler.EndSample();
                }

                this._fpsClock.Poll();
                Time time = this._fpsClock.Time;
                frameTime += this._fpsClock.DeltaTime;
                frames++;
                if (time > lastTime + Time.FromSeconds(1)) {
                    this.Fps = (Time)frames / frameTime;
                    frameTime = Time.Zero;
                    frames = 0;
                    lastTime = time;
                }

                if (this.DefaultCursor != null && App.Window != null) {
                    App.Window.Cursors.CurrentCursor = this.DefaultCursor;
                }

                if (App.Audio != null) {
                    Profiler.BeginSample("Handle Audio Events");
                    App.Audio.HandleEvents();
                    Profiler.EndSample();
                }

                // Handle contexts and post them if there is any changes
                this.SynchronizationContext.HandleQueue();
                this.UpdateStates();

                Profiler.EndSample();
                // --- Main Rendering Loop ---



                switch (this.GameLoopOrder) {
                    case GameLoopOrder.InputUpdateDrawPresent:
                        this.DoInput();
                        this.DoUpdate();
                        this.DoDraw();
                        break;
                    case GameLoopOrder.UpdateInputDrawPresent:
                        this.DoUpdate();
                        this.DoInput();
                        this.DoDraw();
                        break;
                    case GameLoopOrder.InputDrawUpdatePresent:
                        this.DoInput();
                        this.DoDraw();
                        this.DoUpdate();
                        break;
                    case GameLoopOrder.UpdateDrawInputPresent:
                        this.DoUpdate();
                        this.DoDraw();
                        this.DoInput();
                        break;
                    case GameLoopOrder.DrawInputUpdatePresent:
                        this.DoDraw();
                        this.DoInput();
                        this.DoUpdate();
                        break;
                    case GameLoopOrder.DrawUpdateInputPresent:
                        this.DoDraw();
                        this.DoUpdate();
                        this.DoInput();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                this.FrameCount++;

                Profiler.BeginSample("Post-Frame");
                yield return new ApplicationMainIterationResult();

                Profiler.EndSample();
                Profiler.EndFrame();

                while (this.Paused && !this.IsExiting && this._stateStack.Count > 0) {
                    yield return new ApplicationMainIterationResult { DontPresent = true };
                }
            }
            if (this._stateStack.Count == 0) {
                Logger.Log("Exiting due to no states on state stack.");
            }
            this.ClearStates();
            this.ClearDevStates();
            this.UpdateStates();
            this.SynchronizationContext.HandleQueue();
            System.Threading.SynchronizationContext.SetSynchronizationContext(syncContext);
        }

        /// <summary>
        /// Gets the run iterator with the specified state set.
        /// </summary>
        /// <returns>The run iterator.</returns>
        /// <param name="state">Initial state.</param>
        /// <remarks>
        /// Equivalent to calling <see cref="SetState(IAppState)"/> and <see cref="GetRunIterator()"/>
        /// </remarks>
        public IEnumerable<ApplicationMainIterationResult> GetRunIterator(IAppState state) {
            this.SetState(state);
            return this.GetRunIterator();
        }

        #region AppState Handling

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>A task that can be awaited and completes when the state
        /// is then removed from this director.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// This method clears the state stack. Use <see cref="SwitchState(IAppState)"/>
        /// to keep the current state.
        /// </remarks>
        public Task SetState(IAppState state) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            this.ClearStates();
            return this.PushState(state, PopTaskMode.Immediate);
        }

        /// <summary>
        /// Switches the state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>A task that can be awaited and completes when the state
        /// is then removed from this director.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// This method pops off the current state and pushes the new state.
        /// </remarks>
        public Task SwitchState(IAppState state) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            if (this.StateCount > 0) {
                this.PopState();
            }
            return this.PushState(state, PopTaskMode.Immediate);
        }

        /// <summary>
        /// Pushes a new state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="popTaskMode">
        /// Determines when the task from this method completes
        /// after the state is removed.
        /// </param>
        /// <returns>A task that can be awaited and completes when the state
        /// is then removed from this director.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// This pauses the previous state and builds onto the updating
        /// and drawing stack.
        /// </remarks>
        public Task PushState(IAppState state, PopTaskMode popTaskMode = PopTaskMode.Immediate) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            var stateWrapper = new StateWrapper(state, popTaskMode);
            this._stateStack.Push(stateWrapper);
            this._stateChanged = true;
            state.Pushed();
            return stateWrapper.CompletionSource.Task;
        }

        /// <summary>
        /// Pops the current state.
        /// </summary>
        /// <returns>The state that was popped.</returns>
        public IAppState PopState() {
            StateWrapper stateWrapper = this._stateStack.Pop();
            this._stateChanged = true;
            stateWrapper.AppState.Popped();
            if (stateWrapper.PopTaskMode == PopTaskMode.Immediate) {
                stateWrapper.CompletionSource.SetResult(null);
            } else if (!stateWrapper.EnteredStack) {
                stateWrapper.CompletionSource.SetResult(null);
            }
            return stateWrapper.AppState;
        }

        /// <summary>
        /// Pops the specified state.
        /// </summary>
        /// <param name="topState">The specified state.</param>
        /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">The top state is not the specified state.</exception>
        public void PopState(IAppState topState) {
            if (topState == null) {
                throw new ArgumentNullException("topState");
            }
            if (topState != this.PeekState()) {
                throw new InvalidOperationException(string.Format("The specified state ({0}) to pop is not the topmost state (which is {1}).", topState, this.PeekState()));
            }
            this.PopState();
        }

        /// <summary>
        /// Pops states until the specified state is found.
        /// </summary>
        /// <param name="state">The specified state.</param>
        /// <param name="including">if set to <c>true</c>, the specified state will also be popped.</param>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// If <paramref name="state"/> does not exist in the state
        /// stack, this will eventually throw an exception once the
        /// stack is empty.
        /// </remarks>
        public void PopStatesUntil(IAppState state, bool including) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            if (including) {
                while (this.PopState() != state)
                {
                }
            } else {
                while (this.PeekState() != state) this.PopState();
        }
        }

        /// <summary>
        /// Pops the specified state if it is on top. No exception otherwise.
        /// </summary>
        /// <param name="topState">The specified state.</param>
        /// <returns><c>true</c> if state was at the top and was popped. <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <c>null</c>.</exception>
        public bool TryPopState(IAppState topState) {
            if (topState == null) {
                throw new ArgumentNullException("topState");
            }
            if (this.StateCount > 0 && this.PeekState() == topState) {
                this.PopState(topState);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Peeks at a state.
        /// </summary>
        /// <returns>The state.</returns>
        public IAppState PeekState() {
            return this._stateStack.Peek().AppState;
        }

        /// <summary>
        /// Clears the state stack.
        /// </summary>
            public void ClearStates() {
            while (this.StateCount > 0) {
                this.PopState();
            }
        }

        /// <summary>
        /// Determines whether the specified state is ancestors to this app.
        /// </summary>
        /// <returns><c>true</c> if the state is ancestors; otherwise, <c>false</c>.</returns>
        /// <param name="state">State.</param>
        public bool ContainsState(IAppState state) {
            return this._stateStack.Any(sw => sw.AppState == state);
        }

        #endregion
        #region DevState Handling

        /// <summary>
        /// Sets the developer state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>A task that can be awaited and completes when the state
        /// is then removed from this director.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// This method clears the developer state stack. Use <see cref="SwitchDevState(IAppState)"/>
        /// to keep the current developer state.
        /// </remarks>
        public Task SetDevState(IAppState state) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            this.ClearDevStates();
            return this.PushDevState(state, PopTaskMode.Immediate);
        }

        /// <summary>
        /// Switches the developer state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>A task that can be awaited and completes when the state
        /// is then removed from this director.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// This method pops off the current developer state and pushes the new developer state.
        /// </remarks>
        public Task SwitchDevState(IAppState state) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            if (this.DevStateCount > 0) {
                this.PopDevState();
            }
            return this.PushDevState(state, PopTaskMode.Immediate);

        }

        /// <summary>
        /// Pushes a new developer state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="popTaskMode">
        /// Determines when the task from this method completes
        /// after the state is removed.
        /// </param>
        /// <returns>A task that can be awaited and completes when the state
        /// is then removed from this director.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// This pauses the previous state and builds onto the updating
        /// and drawing stack.
        /// </remarks>
        public Task PushDevState(IAppState state, PopTaskMode popTaskMode = PopTaskMode.Immediate) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            var stateWrapper = new StateWrapper(state, popTaskMode);
            this._devStateStack.Push(stateWrapper);
            this._stateChanged = true;
            state.Pushed();
            return stateWrapper.CompletionSource.Task;
        }

        /// <summary>
        /// Pops the current developer state.
        /// </summary>
        /// <returns>The state that was popped.</returns>
        public IAppState PopDevState() {
            StateWrapper stateWrapper = this._devStateStack.Pop();
            this._stateChanged = true;
            stateWrapper.AppState.Popped();
            if (stateWrapper.PopTaskMode == PopTaskMode.Immediate) {
                stateWrapper.CompletionSource.SetResult(null);
            } else if (!stateWrapper.EnteredStack) {
                stateWrapper.CompletionSource.SetResult(null);
            }
            return stateWrapper.AppState;
        }

        /// <summary>
        /// Pops the specified developer state.
        /// </summary>
        /// <param name="topState">The specified developer state.</param>
        /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">The top state is not the specified developer state.</exception>
        public void PopDevState(IAppState topState) {
            if (topState == null) {
                throw new ArgumentNullException("topState");
            }
            if (topState != this.PeekDevState()) {
                throw new InvalidOperationException("The specified state to pop is not the topmost developer state.");
            }
            this.PopDevState();
        }

        /// <summary>
        /// Pops states until the specified developer state is found.
        /// </summary>
        /// <param name="state">The specified developer state.</param>
        /// <param name="including">if set to <c>true</c>, the specified developer state will also be popped.</param>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <c>null</c>.</exception>
        /// <remarks>
        /// If <paramref name="state"/> does not exist in the developer state
        /// stack, this will eventually throw an exception once the
        /// stack is empty.
        /// </remarks>
        public void PopDevStatesUntil(IAppState state, bool including) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            if (including) {
                while (this.PopDevState() != state)
                {
                }
            } else {
                while (this.PeekDevState() != state) this.PopDevState();
        }
        }

        /// <summary>
        /// Pops the specified developer state if it is on top. No exception otherwise.
        /// </summary>
        /// <param name="topState">The specified developer state.</param>
        /// <returns><c>true</c> if state was at the top and was popped. <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <c>null</c>.</exception>
        public bool TryPopDevState(IAppState topState) {
            if (topState == null) {
                throw new ArgumentNullException("topState");
            }
            if (this.DevStateCount > 0 && this.PeekDevState() == topState) {
                this.PopDevState(topState);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Peeks at a developer state.
        /// </summary>
        /// <returns>The developer state.</returns>
        public IAppState PeekDevState() {
            return this._devStateStack.Peek().AppState;
        }

        /// <summary>
        /// Clears the developer state stack.
        /// </summary>
            public void ClearDevStates() {
            while (this.DevStateCount > 0) {
                this.PopDevState();
            }
        }

        /// <summary>
        /// Determines whether the specified developer state is ancestors to this app.
        /// </summary>
        /// <returns><c>true</c> if the developer state is ancestors; otherwise, <c>false</c>.</returns>
        /// <param name="state">Developer state.</param>
        public bool ContainsDevState(IAppState state) {
            return this._devStateStack.Any(sw => sw.AppState == state);
        }
        #endregion

        /// <summary>
        /// Forces the exit of the director.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <see cref="Exit"/> exists in the <see cref="Director"/> moreso
        /// for bailouts in exceptional circumstances. Normally the run loop
        /// ends once the state stack is empty, which helps
        /// ensure that the game exits nicely. If, for
        /// some reason the program must exit before that,
        /// call this.
        /// </para>
        /// </remarks>
        public void Exit() {
            this.IsExiting = true;
            this.Paused = false;
            Logger.Log("Director received exit call.");
        }

        /// <summary>
        /// Executes the action on the next available call to the main thread.
        /// </summary>
        /// <param name="action">Action.</param>
        /// <remarks>
        /// This is an alias for using the <see cref="SynchronizationContext"/>'s
        /// Post method.
        /// </remarks>
        public void ExecuteOnMainThread(Action action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (Thread.CurrentThread == this.MainThread) {
                action();
            } else {
                this.SynchronizationContext.Post(action);
            }
        }

        #region Private methods

        private void UpdateStates() {
            this._limboStates.RemoveAll(sw => {
                if (!sw.AppState.KeepInLimbo) {
                    if (sw.PopTaskMode == PopTaskMode.AfterLimbo) {
                        sw.CompletionSource.SetResult(null);
                    }
                    return true;
                }
                return false;
            });

            if (this._stateChanged) {
                var createdStates = new List<StateWrapper>();
                var removedStates = new List<StateWrapper>();

                foreach (StateWrapper wrapper in this._stateStack.Where(sw2 => !this._curStateStack.Contains(sw2)).Reverse()) {
                    createdStates.Add(wrapper);
                }
                foreach (StateWrapper wrapper in this._devStateStack.Where(sw2 => !this._curStateStack.Contains(sw2)).Reverse()) {
                    createdStates.Add(wrapper);
                }

                IAppState newTopState = this._stateStack.Count > 0 ? this._stateStack.Peek().AppState : null;
                IAppState newTopDevState = this._devStateStack.Count > 0 ? this._devStateStack.Peek().AppState : null;

                foreach (StateWrapper wrapper in this._curStateStack.Where(sw2 =>
                        this._stateStack.All(sw3 => sw3 != sw2) && this._devStateStack.All(sw3 => sw3 != sw2))) {
                    removedStates.Add(wrapper);
                }

                var newStateStack = new Stack<StateWrapper>(this._stateStack.Count + this._devStateStack.Count);
                foreach (StateWrapper wrapper in this._devStateStack) {
                    newStateStack.Push(wrapper);
                }
                foreach (StateWrapper wrapper in this._stateStack) {
                    newStateStack.Push(wrapper);
                }
                this._curStateStack = new Stack<StateWrapper>(newStateStack);

                this._stateChanged = false;


                if (newTopState != this._oldTopState) {
                    this._oldTopState ?.DeactivatedDelayed();
                }
                if (newTopDevState != this._oldTopDevState) {
                    this._oldTopDevState ?.DeactivatedDelayed();
                }

                
                foreach (StateWrapper stw in removedStates) {
                    stw.AppState.PoppedDelayed();
                    if (stw.AppState.KeepInLimbo) {
                        this._limboStates.Insert(0, stw);
                        if (stw.PopTaskMode == PopTaskMode.EndOfFrame) {
                            stw.CompletionSource.SetResult(null);
                        }
                    } else if (stw.PopTaskMode != PopTaskMode.Immediate) {
                        stw.CompletionSource.SetResult(null);
                    }
                }

                foreach (StateWrapper stw in createdStates) {
                    stw.EnteredStack = true;
                    stw.AppState.PushedDelayed();
                }

                if (newTopDevState != this._oldTopDevState) {
                    if (newTopDevState != null) {
                        newTopDevState.ActivatedDelayed();
                    }
                }
                if (newTopState != this._oldTopState) {
                    if (newTopState != null) {
                        newTopState.ActivatedDelayed();
                    }
                }

                this._oldTopState = newTopState;
                this._oldTopDevState = newTopDevState;
            }
        }

        private void DoInput() {
            if (App.Input != null) {
                Profiler.BeginSample("Poll InputManager");
                App.Input.Poll();
                Profiler.EndSample();
            }

            Profiler.BeginSample("Input", Color.Yellow);
            this.InputStarting?.Invoke(this, EventArgs.Empty);


            this.CallInput();


            this.InputEnded?.Invoke(this, EventArgs.Empty);
            Profiler.EndSample();

            this.UpdateStates();

        }

        private void DoUpdate() {
            Profiler.BeginSample("Update", Color.Red);
            this.UpdateStarting?.Invoke(this, EventArgs.Empty);


            this.CallUpdate();

            // Update the limbo states
            for (var i = this._limboStates.Count - 1; i >= 0; i--) {
                var sw = this._limboStates[i];
                if (!sw.Updated) {
                    if (sw.AppState.AlwaysUpdate) {
                        sw.AppState.Update(() => { });
                    }
                } else {
                    sw.Updated = false;
                }
            }

            // Update any states that have not been updated
            // This can happen if a state is first pushed
            // when a Input or Draw was called earlier in the frame.
            foreach (var sw in this._curStateStack) {
                if (!sw.Updated) {
                    if (sw.AppState.AlwaysUpdate) {
                        sw.AppState.Update(() => { });
                    }
                } else {
                    sw.Updated = false;
                }
            }

            this.UpdateEnded?.Invoke(this, EventArgs.Empty);
            Profiler.EndSample();
            this.UpdateStates();
        }

        private void DoDraw() {
            if (App.Graphics != null && App.Graphics.CanRender) {
                Profiler.BeginSample("Draw", Color.Green);
                using (App.Graphics.BeginDraw()) {
                    if (App.Clock != null) {
                        App.Graphics.SetFloat(BuiltinShaderConstantIDs.Time, (float)App.Clock.Time);
                    }
                    App.Graphics.SetVector2D(BuiltinShaderConstantIDs.ScreenSize, App.Window.Size);
                    this.DrawStarting?.Invoke(this, EventArgs.Empty);

                    this.CallDraw();
                    this.DrawEnded?.Invoke(this, EventArgs.Empty);
                    this.DrawDebugText();
                }
                Profiler.EndSample();
            }
            this.UpdateStates();

        }

        private void CallInput() {
            if (this._limboStates.Count > 0) {
                var idx = this._limboStates.Count - 1;
                var sw = this._limboStates[idx];
                this._limboStates.RemoveAt(idx);
                sw.AppState.Input(this._callInput);
                this._limboStates.Add(sw);
            } else if (this._curStateStack.Count > 0) {
                var sw = this._curStateStack.Pop();
                sw.AppState.Input(this._callInput);
                this._curStateStack.Push(sw);
            }
        }

        private void CallDraw() {
            if (this._limboStates.Count > 0) {
                var idx = this._limboStates.Count - 1;
                var sw = this._limboStates[idx];
                this._limboStates.RemoveAt(idx);
                sw.AppState.Draw(this._callDraw);
                this._limboStates.Add(sw);
            } else if (this._curStateStack.Count > 0) {
                var sw = this._curStateStack.Pop();
                sw.AppState.Draw(this._callDraw);
                this._curStateStack.Push(sw);
            }
        }

        private void CallUpdate() {
            if (this._limboStates.Count > 0) {
                var idx = this._limboStates.Count - 1;
                var sw = this._limboStates[idx];
                this._limboStates.RemoveAt(idx);
                sw.AppState.Update(this._callUpdate);
                sw.Updated = true;
                this._limboStates.Add(sw);
            } else if (this._curStateStack.Count > 0) {
                var sw = this._curStateStack.Pop();
                sw.AppState.Update(this._callUpdate);
                sw.Updated = true;
                this._curStateStack.Push(sw);
            }
        }

        private string CallGetDebugText () {
            if (this._limboStates.Count > 0) {
                var idx = this._limboStates.Count - 1;
                var sw = this._limboStates[idx];
                this._limboStates.RemoveAt(idx);
                var result = sw.AppState.GetDebugText(this.CallGetDebugText);
                this._limboStates.Add(sw);
                return result;
            } else if (this._curStateStack.Count > 0) {
                var sw = this._curStateStack.Pop();
                var result = sw.AppState.GetDebugText(this.CallGetDebugText);
                this._curStateStack.Push(sw);
                return result;
            } else {
                return null;
            }
        }

        private void DrawDebugText() {
            if (EnableFrameStepMode) {
                DynamicFont.Default.DrawText(App.Graphics, "FRAME STEP MODE ENABLED\nPress ~ to advance one frame.\nPress shift-~ to disable.", IntVector2D.Zero, Color.Red, new Color(0f, 0f, 0f, 0.4f), (int)(16f * GuiRoot.GlobalUIScale), FontStyle.Regular);
            } else {
                IntVector2D textPosition;
                switch (DebugMode) {
                    case DebugMode.FpsInCorner:
                        DynamicFont.Default.DrawText(App.Graphics, Fps.ToString("N"), IntVector2D.Zero, Color.White, new Color(0.0f, 0.0f, 0.0f, 0.4f), (int)(16.0f * GuiRoot.GlobalUIScale), FontStyle.Regular);
                        break;
                    case DebugMode.FpsFollowsCursor:
                        textPosition = (IntVector2D)App.Mouse.Location;
                        if (App.Window != null) {
                            textPosition.X += App.Window.Cursors.CurrentCursor.Size.X;
                            textPosition.Y += App.Window.Cursors.CurrentCursor.Size.Y;
                        } else {
                            textPosition.X += 32;
                            textPosition.Y += 32;
                        }
                        DynamicFont.Default.DrawText(App.Graphics, Fps.ToString("N"), textPosition, Color.White, new Color(0.0f, 0.0f, 0.0f, 0.4f), (int)(16.0f * GuiRoot.GlobalUIScale), FontStyle.Regular);
                        break;
                    case DebugMode.Full: {
                            StringBuilder appText = new StringBuilder("");
                            // Director
                            appText.Append("Director\n");
                            if (App.Clock != null) {
                                appText.Append($"  fps: {Fps:N} ({1000.0f / Fps:N} ms)\n");
                            }
                            appText.Append($"  frame count: {FrameCount}\n");
                            appText.Append($"  GC count: {GC.CollectionCount(0)}/{GC.CollectionCount(1)}/{GC.CollectionCount(2)}\n");

                            // Platform
                            if (App.Platform != null) {
                                appText.Append(App.Platform.GetDebugText());
                            }

                            // Window
                            if (App.Window != null) {
                                appText.Append(App.Window.GetDebugText());
                            }

                            // Graphics
                            if (App.Graphics != null) {
                                appText.Append(App.Graphics.GetDebugText());
                            }

                            // Audio
                            if (App.Audio != null) {
                                appText.Append(App.Audio.GetDebugText());
                            }

                            // Input
                            if (App.Input != null) {
                                appText.Append(App.Input.GetDebugText());
                            }

                            // Clock
                            if (App.Clock != null) {
                                appText.Append(App.Clock.GetDebugText());
                            }

                            appText.Append(CallGetDebugText() ?? "");

                            if (this.RetrievingDebugText != null) {
                                var args = new DebugTextEventArgs();
                                this.RetrievingDebugText(this, args);
                                appText.Append(args.GetDebugText());
                            }

                            DynamicFont.Default.DrawText(App.Graphics, appText.ToString(), IntVector2D.Zero, Color.White, new Color(0.0f, 0.0f, 0.0f, 0.4f), (int)(16.0f * GuiRoot.GlobalUIScale), FontStyle.Regular);
                        }
                        break;
                }
            }
        }

        private void OnRequestExit(object sender, CancelEventArgs e) {
            e.Cancel = true;
            if (!this.IsExiting && this._stateStack.Count > 0) {
                var args = new CancelEventArgs(false);
                this.ExitRequested?.Invoke(this, args);
                if (!args.Cancel) {
                    this.Exit();
                }
            }
        }

        private void OnExit(object sender, EventArgs e) {
            this.Exit();
        }

        private void OnWindowLostFocus(object sender, EventArgs e) {
            if (AutoPause) {
                Paused = true;
            }
        }

        private void OnWindowGainedFocus(object sender, EventArgs e) {
            if (AutoPause) {
                Paused = false;
            }
        }

        #endregion

        #endregion
    }
}
