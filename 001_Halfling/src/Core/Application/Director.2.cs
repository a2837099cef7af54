using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Logging;
using Halfling.Timing;
using Halfling.Windows;

using DrawingFontStyle = global::System.Drawing.FontStyle;

namespace Halfling.Application
{
    public partial class Director
    {
        private partial class StateWrapper
        {
            public StateWrapper(IAppState state)
            {
                CompletionSource = new TaskCompletionSource<object>();
                AppState = state;
            }
        }

        #region Fields

        HighResClock _fpsClock;
        /// <summary>
        /// If true, call SetPassData methods on the next iteration.
        /// </summary>
        bool _stateChanged;

        private StateMethodInvoker _callUpdate;
        private StateMethodInvoker _callInput;
        private StateMethodInvoker _callDraw;

        Stack<StateWrapper> _stateStack;
        Stack<StateWrapper> _devStateStack;
        /// <summary>
        /// The current state stack, postprocessed for convenience
        /// when handling state change.
        /// </summary>
        /// <seealso cref="UpdateStates"/>
        Stack<IAppState> _curStateStack;

        IAppState _oldTopState;
        IAppState _oldTopDevState;

        #endregion

        #region Events and Properties

        /// <summary>
        /// Triggered when the director requests debug text.
        /// </summary>
        public event EventHandler<DebugTextEventArgs> RetrievingDebugText;
        /// <summary>
        /// Triggered when the director begins updating.
        /// </summary>
        public event EventHandler<EventArgs> UpdateStarting;
        /// <summary>
        /// Triggered when the director finishes updating.
        /// </summary>
        public event EventHandler<EventArgs> UpdateEnded;
        /// <summary>
        /// Triggered when the director begins input.
        /// </summary>
        public event EventHandler<EventArgs> InputStarting;
        /// <summary>
        /// Triggered when the director finishes input.
        /// </summary>
        public event EventHandler<EventArgs> InputEnded;
        /// <summary>
        /// Triggered when the director begins drawing.
        /// </summary>
        public event EventHandler<EventArgs> DrawStarting;
        /// <summary>
        /// Triggered when the director finishes drawing.
        /// </summary>
        public event EventHandler<EventArgs> DrawEnded;
        /// <summary>
        /// Triggered when an exit is requested.
        /// </summary>
        public event EventHandler<CancelEventArgs> ExitRequested;

        /// <summary>
        /// Obtains the number of regular states currently on the stack.
        /// </summary>
        /// <remarks>
        /// Dev states are counted seperately.
        /// </remarks>
        public int StateCount
        {
            get
            {
                return _stateStack.Count;
            }
        }

        /// <summary>
        /// Obtains the number of dev states currently on the stack.
        /// </summary>
        /// <remarks>
        /// Regular states are counted seperately.
        /// </remarks>
        public int DevStateCount
        {
            get
            {
                return _devStateStack.Count;
            }
        }

        #endregion

        public Director(DebugMode debugMode = DebugMode.None, bool autoPause = false)
        {
            _fpsClock = new HighResClock();
            _stateStack = new Stack<StateWrapper>();
            _devStateStack = new Stack<StateWrapper>();
            _curStateStack = new Stack<IAppState>();

            this.SynchronizationContext = new QueueingSyncContext();

            this.DebugMode = debugMode;
            this.AutoPause = autoPause;

            _callUpdate = CallUpdate;
            _callInput = CallInput;
            _callDraw = CallDraw;

            App.Window.Minimized += OnWindowLostFocus;
            App.Window.Restored += OnWindowGainedFocus;
            App.Window.Closing += OnRequestExit;
            App.Window.Closed += OnExit;
            App.Window.Activated += OnWindowGainedFocus;
            App.Window.Deactivated += OnWindowLostFocus;
        }

        #region Control

        public IEnumerable<ApplicationMainIterationResult> GetRunIterator()
        {
            if (_stateStack.Count == 0)
                throw new InvalidOperationException("No state was specified.");

            MainThread = Thread.CurrentThread;

            var oldSyncContext = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);

            _stateChanged = true;
            Paused = false;
            this.FrameCount = 0;

            int fpsFrameCounter = 0;
            Time fpsTime = Time.Zero;
            Time lastFpsTime = Time.Zero;

            while (!IsExiting && _stateStack.Count > 0)
            {
                UpdateStates();

                if (App.Clock != null)
                    App.Clock.Poll();
                if (App.Input != null)
                    App.Input.Poll();

                _fpsClock.Poll();
                Time curTime = _fpsClock.Time;
                fpsTime += _fpsClock.DeltaTime;
                fpsFrameCounter++;

                if (curTime > lastFpsTime + Time.FromSeconds(1.0))
                {
                    Fps = fpsFrameCounter / fpsTime;
                    fpsTime = Time.Zero;
                    fpsFrameCounter = 0;
                    lastFpsTime = curTime;
                }

                if (DefaultCursor != null && App.Window != null)
                    App.Window.Cursors.CurrentCursor = DefaultCursor;
                
                if (App.Audio != null)
                    App.Audio.HandleEvents();
                
                SynchronizationContext.HandleQueue();

                #region Input

                InputStarting?.Invoke(this, EventArgs.Empty);

                CallInput();

                InputEnded?.Invoke(this, EventArgs.Empty);

                UpdateStarting?.Invoke(this, EventArgs.Empty);

                CallUpdate();

                UpdateEnded?.Invoke(this, EventArgs.Empty);

                #endregion

                #region Drawing

                if (App.Graphics != null && App.Graphics.CanRender)
                {
                    // Contibute the current time for shaders
                    if (App.Clock != null)
                        App.Graphics.SetFloat(BuiltinShaderConstantIDs.Time, App.Clock.Time);

                    // Draw call
                    DrawStarting?.Invoke(this, EventArgs.Empty);

                    CallDraw();

                    DrawEnded?.Invoke(this, EventArgs.Empty);

                    // Draw debug text
                    DrawDebugText();
                }
                #endregion

                // Final FPS counting stuff
                FrameCount++;

                yield return new ApplicationMainIterationResult() { SuggestedSleepTime = FrameSleep };

                // Paused
                while (Paused && !IsExiting && _stateStack.Count > 0)
                    yield return new ApplicationMainIterationResult() { SuggestedSleepTime = FrameSleep };
            }

            // If there are no states, log that.
            if (_stateStack.Count == 0)
                Logger.Log("Exiting due to no states on state stack.");

            ClearStates();
            ClearDevStates();

            UpdateStates();

            System.Threading.SynchronizationContext.SetSynchronizationContext(oldSyncContext);
        }

        public IEnumerable<ApplicationMainIterationResult> GetRunIterator(IAppState state)
        {
            SetState(state);
            return GetRunIterator();
        }
        #endregion

        #region State Management
        /// <summary>
        /// Clears all states and calls SetPassData in the next iteration.
        /// </summary>
        public Task SetState(IAppState state)
        {
            ClearStates();
            return PushState(state);
        }

        /// <summary>
        /// Pops a state and pushes the specified state,
        /// and calls SetPassData in the next iteration.
        /// </summary>
        public Task SwitchState(IAppState state)
        {
            if (StateCount > 0)
                PopState();
            return PushState(state);
        }

        /// <summary>
        /// Pushes a state and calls SetPassData in the next iteration
        /// if a new state was pushed.
        /// </summary>
        public Task PushState(IAppState state)
        {
            StateWrapper sw = new StateWrapper(state);
            _stateStack.Push(sw);
            _stateChanged = true;

            return sw.CompletionSource.Task;
        }

        /// <summary>
        /// Pops a state and calls SetPassData in the next iteration
        /// if a new state was popped.
        /// </summary>
        public IAppState PopState()
        {
            var sw = _stateStack.Pop();
            _stateChanged = true;

            sw.CompletionSource.SetResult(null);

            return sw.AppState;
        }

        public void PopState(IAppState topState)
        {
            if (topState != PeekState())
                throw new InvalidOperationException("The specified state to pop is not the topmost state.");

            PopState();
        }

        /// <summary>
        /// Peeks at the state currently being used.
        /// </summary>
        /// <returns></returns>
        public IAppState PeekState()
        {
            return _stateStack.Peek().AppState;
        }

        /// <summary>
        /// Pops all states on the stack
        /// and calls SetPassData in the next iteration.
        /// </summary>
        public void ClearStates()
        {
            while (StateCount > 0)
                PopState();
        }

        /// <summary>
        /// Returns true if the specified state is currently being managed by this director.
        /// </summary>
        public bool ContainsState(IAppState state)
        {
            return _stateStack.Any(sw => sw.AppState == state);
        }
        #endregion

        #region Dev States

        /// <summary>
        /// Sets a state for developer userand calls SetPassData in the next iteration.
        /// </summary>
        public Task SetDevState(IAppState state)
        {
            ClearDevStates();
            return PushDevState(state);
        }

        /// <summary>
        /// Pops a state and pushes the specified state,
        /// for developer use and calls SetPassData in the next iteration.
        /// </summary>
        public Task SwitchDevState(IAppState state)
        {
            if (DevStateCount > 0)
                PopDevState();
            return PushDevState(state);
        }

        /// <summary>
        /// Pushes a state and calls SetPassData in the next iteration
        /// if a new state was pushed.
        /// </summary>
        public Task PushDevState(IAppState state)
        {
            StateWrapper sw = new StateWrapper(state);
            _devStateStack.Push(sw);
            _stateChanged = true;

            return sw.CompletionSource.Task;
        }

        /// <summary>
        /// Pops a state for developer use,
        /// and calls SetPassData in the next iteration
        /// if a new state was popped.
        /// </summary>
        public IAppState PopDevState()
        {
            var sw = _devStateStack.Pop();
            _stateChanged = true;

            sw.CompletionSource.SetResult(null);

            return sw.AppState;
        }

        public void PopDevState(IAppState topState)
        {
            if (topState != PeekDevState())
                throw new InvalidOperationException("The specified state to pop is not the topmost developer state.");

            PopDevState();
        }

        /// <summary>
        /// Peeks at the state for developer use currently being used.
        /// </summary>
        /// <returns></returns>
        public IAppState PeekDevState()
        {
            return _devStateStack.Peek().AppState;
        }

        /// <summary>
        /// Pops all states on the stack for developer use
        /// and calls SetPassData in the next iteration.
        /// </summary>
        public void ClearDevStates()
        {
            while (DevStateCount > 0)
                PopDevState();
        }

        /// <summary>
        /// Returns true if the specified state is currently being managed by this director,
        /// in the context of developer use.
        /// </summary>
        public bool ContainsDevState(IAppState state)
        {
            return _devStateStack.Any(sw => sw.AppState == state);
        }
        #endregion

        /// <summary>
        /// Makes the director exit.
        /// </summary>
        public void Exit()
        {
            this.IsExiting = true;
            this.Paused = false;

            Logger.Log("Director received exit call.");
        }

        /// <summary>
        /// Executes an action in the main thread.
        /// This method will return immediately, and the action will be called after the next yield in the main loop.
        /// </summary>
        /// <remarks>
        /// If executing in the main thread, the action is executed immediately.
        /// Exceptions are propogated as usual.
        /// </remarks>
        /// <param name="action">The action to be executed in the main thread.</param>
        public void ExecuteOnMainThread(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (Thread.CurrentThread == MainThread)
            {
                action();
                return;
            }

            SynchronizationContext.Post(action);
        }

        private void UpdateStates()
        {
            // Updates our fancy state stack
            if (_stateChanged)
            {
                // The list of the new states pushed since now.
                var pushStackList = new List<IAppState>();
                // The list of old states that were popped.
                var popStackList = new List<IAppState>();

                foreach (var s in _stateStack.Select(sw => sw.AppState).Where(s => !_curStateStack.Contains(s)).Reverse())
                    pushStackList.Add(s);
                foreach (var s in _devStateStack.Select(sw => sw.AppState).Where(s => !_curStateStack.Contains(s)).Reverse())
                    pushStackList.Add(s);

                var topState = _stateStack.Count > 0 ? _stateStack.Peek().AppState : null;
                var topDevState = _devStateStack.Count > 0 ? _devStateStack.Peek().AppState : null;

                foreach (var s in _curStateStack.Where(s => _stateStack.All(sw => sw.AppState != s) && _devStateStack.All(sw => sw.AppState != s)))
                    popStackList.Add(s);

                var newCurStates = new Stack<IAppState>(_stateStack.Count + _devStateStack.Count);
                foreach (var sw in _devStateStack)
                    newCurStates.Push(sw.AppState);
                foreach (var sw in _stateStack)
                    newCurStates.Push(sw.AppState);

                _curStateStack = new Stack<IAppState>(newCurStates);

                // Reset this to false so we don't keep doing this.
                _stateChanged = false;

                // Call state methods for states that are no longer valid.
                if (topState != _oldTopState)
                    _oldTopState?.Deactivated();
                if (topDevState != _oldTopDevState)
                    _oldTopDevState?.Deactivated();

                foreach (var s in popStackList)
                    s.Popped();
                foreach (var s in pushStackList)
                    s.Pushed();

                if (topDevState != _oldTopDevState && topDevState != null)
                    topDevState.Activated();
                if (topState != _oldTopState && topState != null)
                    topState.Activated();

                _oldTopState = topState;
                _oldTopDevState = topDevState;
            }
        }

        #region State Calls

        private void CallInput()
        {
            if (_curStateStack.Count > 0)
            {
                var s = _curStateStack.Pop();
                s.Input(_callInput);
                _curStateStack.Push(s);
            }
        }

        private void CallDraw()
        {
            if (_curStateStack.Count > 0)
            {
                var s = _curStateStack.Pop();
                s.Draw(_callDraw);
                _curStateStack.Push(s);
            }
        }

        private void CallUpdate()
        {
            if (_curStateStack.Count > 0)
            {
                var s = _curStateStack.Pop();
                s.Update(_callUpdate);
                _curStateStack.Push(s);
            }
        }

        private string CallGetDebugText()
        {
            if (_curStateStack.Count > 0)
            {
                var s = _curStateStack.Pop();
                var str = s.GetDebugText(CallGetDebugText);
                _curStateStack.Push(s);
                return str;
            }
            return null;
        }

        #endregion

        private void DrawDebugText()
        {
            switch (this.DebugMode)
            {
                case DebugMode.None:
                default:
                    return;
                case DebugMode.FpsInCorner:
                    {
                        var fpsText = $"FPS: {Fps:N} ({1000f / Fps:N} ms)";
                        DynamicFont.Default.DrawText(App.Graphics, fpsText, IntVector2D.Zero, Color.White,
                            new Color(0f, 0f, 0f, 0.4f), (int)(16 * GuiRoot.GlobalUIScale), DrawingFontStyle.Regular, 0f, true);
                        break;
                    }
                case DebugMode.FpsFollowsCursor:
                    {
                        var fpsText = Fps.ToString("N");

                        IntVector2D loc = App.Mouse.Location;
                        if (App.Window != null)
                        {
                            loc.X += App.Window.Cursors.CurrentCursor.Size.X;
                            loc.Y += App.Window.Cursors.CurrentCursor.Size.Y;
                        }
                        else
                        {
                            loc.X += 32;
                            loc.Y += 32;
                        }

                        DynamicFont.Default.DrawText(App.Graphics, fpsText, loc, Color.White,
                            new Color(0f, 0f, 0f, 0.4f), (int)(16 * GuiRoot.GlobalUIScale), DrawingFontStyle.Regular, 0f, true);
                        break;
                    }
                case DebugMode.Full:
                    {
                        // Debug string from modules
                        var sb = new StringBuilder("");

                        sb.Append("Director\n");
                        if (App.Clock != null)
                            sb.Append($"  fps: {Fps:N} ({1000f / Fps:N} ms)\n");
                        sb.Append($"  frame count: {FrameCount}\n");
                        sb.Append($"  GC count: {GC.CollectionCount(0)}/{GC.CollectionCount(1)}/{GC.CollectionCount(2)}\n");

                        if (App.Window != null)
                            sb.Append(App.Window.GetDebugText());
                        if (App.Graphics != null)
                            sb.Append(App.Graphics.GetDebugText());
                        if (App.Audio != null)
                            sb.Append(App.Audio.GetDebugText());
                        if (App.Input != null)
                            sb.Append(App.Input.GetDebugText());
                        if (App.Clock != null)
                            sb.Append(App.Clock.GetDebugText());

                        sb.Append(CallGetDebugText() ?? "");

                        if (RetrievingDebugText != null)
                        {
                            var args = new DebugTextEventArgs();
                            RetrievingDebugText(this, args);
                            sb.Append(args.GetDebugText());
                        }

                        // Pass
                        DynamicFont.Default.DrawText(App.Graphics, sb.ToString(), IntVector2D.Zero, Color.White,
                            new Color(0f, 0f, 0f, 0.4f), (int)(16 * GuiRoot.GlobalUIScale), DrawingFontStyle.Regular, 0f, true);
                        break;
                    }
            }
        }

        #region OnX

        private void OnRequestExit(object sender, CancelEventArgs e)
        {
            e.Cancel = true;

            if (!IsExiting && _stateStack.Count > 0)
            {
                var requestEvent = new CancelEventArgs(false);
                ExitRequested?.Invoke(this, requestEvent);

                if (!requestEvent.Cancel)
                    Exit();
            }
        }

        private void OnExit(object sender, EventArgs e)
        {
            Exit();
        }

        private void OnWindowLostFocus(object sender, EventArgs e)
        {
            if (AutoPause)
                Paused = true;
        }

        private void OnWindowGainedFocus(object sender, EventArgs e)
        {
            if (AutoPause)
                Paused = false;
        }

        #endregion

    }
}
