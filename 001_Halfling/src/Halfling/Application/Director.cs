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

namespace Halfling.Application
{
	/// <summary>
	/// Manages a stack of application states, handling their updating, drawing, and transitions.
	/// </summary>
	public class Director
	{
		#region Fields, Properties, Events

		private readonly HighResClock _fpsClock;

		private readonly Stack<StateWrapper> _stateStack, _devStateStack;
		private Stack<StateWrapper> _curStateStack;

		private readonly List<StateWrapper> _limboStates;

		private bool _stateChanged;

		#pragma warning disable 649
		private IAppState _oldTopState, _oldTopDevState;
		#pragma warning restore 649

		private readonly StateMethodInvoker _callUpdate;
		private readonly StateMethodInvoker _callInput;
		private readonly StateMethodInvoker _callDraw;

		private class StateWrapper
		{
			public StateWrapper(IAppState state, PopTaskMode popTaskMode)
			{
				CompletionSource = new TaskCompletionSource<object>();
				AppState = state;
				PopTaskMode = popTaskMode;
			}

			public TaskCompletionSource<object> CompletionSource { get; private set; }

			public IAppState AppState { get; private set; }

			public PopTaskMode PopTaskMode { get; private set; }

			public bool Updated { get; set; }

			public bool EnteredStack { get; set; }
		}

		/// <summary>Raised when the debug text is being gathered for drawing.</summary>
		public event EventHandler<DebugTextEventArgs> RetrievingDebugText;

		/// <summary>Raised before the state(s) are updated.</summary>
		public event EventHandler<EventArgs> UpdateStarting;

		/// <summary>Raised after all states are finished updating.</summary>
		public event EventHandler<EventArgs> UpdateEnded;

		/// <summary>Raised before states handle input.</summary>
		public event EventHandler<EventArgs> InputStarting;

		/// <summary>Raised after all states are finished handling input.</summary>
		public event EventHandler<EventArgs> InputEnded;

		/// <summary>Raised before states are drawn.</summary>
		public event EventHandler<EventArgs> DrawStarting;

		/// <summary>Raised after all states have finished drawing.</summary>
		public event EventHandler<EventArgs> DrawEnded;

		/// <summary>Raised when the director wants to exit.  This can be used to cancel the exit, or get a chance to save data or prompt the user first.</summary>
		public event EventHandler<CancelEventArgs> ExitRequested;

		/// <summary>Gets the number of states on the state stack.</summary>
		public int StateCount { get { return _stateStack.Count; } }

		/// <summary>Gets an enumerator that iterates through the state stack, starting from the top and proceeding to the bottom.</summary>
		public IEnumerable<IAppState> States
		{
			get { foreach (StateWrapper wrapper in _stateStack) yield return wrapper.AppState; }
		}

		/// <summary>Gets the number of developer states on the developer state stack.</summary>
		public int DevStateCount { get { return _devStateStack.Count; } }

		/// <summary>Gets an enumerator that iterates through the developer state stack, starting from the top and proceeding to the bottom.</summary>
		public IEnumerable<IAppState> DevStates
		{
			get { foreach (StateWrapper wrapper in _devStateStack) yield return wrapper.AppState; }
		}

		/// <summary>Gets the current FPS being reported by the director.</summary>
		public float Fps { get; private set; }

		/// <summary>Gets the value of the monotonically increasing frame counter.</summary>
		public int FrameCount { get; private set; }

		/// <summary>Gets the thread that the message pump is operational on.</summary>
		public Thread MainThread { get; private set; }

		/// <summary>A synchronization context that guarantees any delegates sent to it will be executed on the main thread.</summary>
		public QueueingSyncContext SynchronizationContext { get; private set; }

		/// <summary>Gets or sets whether or not the director will pause whenever the main window is deactivated or minimized.</summary>
		public bool AutoPause { get; set; }

		/// <summary>Gets or sets whether or not the director is paused.</summary>
		public bool Paused { get; set; }

		/// <summary>Gets or sets the time the main loop is suggested to sleep after each frame.</summary>
		public Time FrameSleep { get; set; }

		/// <summary>Gets whether or not the director is in the process of exiting.</summary>
		public bool IsExiting { get; private set; }

		/// <summary>Gets or sets the cursor to use by default if another cursor isn't set by any applicable objects.</summary>
		public Cursor DefaultCursor { get; set; }

		private DebugMode p_debugMode;
		/// <summary>Gets or sets the current debug mode.</summary>
		public DebugMode DebugMode
		{
			get { return p_debugMode; }
			set
			{
				if (!Enum.IsDefined(typeof(DebugMode), value))
					throw new InvalidEnumArgumentException("value", (int)value, typeof(DebugMode));

				p_debugMode = value;
			}
		}

		private GameLoopOrder p_gameLoopOrder;
		/// <summary>Gets or sets the order in which the events of the game loop are executed.</summary>
		public GameLoopOrder GameLoopOrder
		{
			get { return p_gameLoopOrder; }
			set
			{
				if (!Enum.IsDefined(typeof(GameLoopOrder), value))
					throw new InvalidEnumArgumentException("value", (int)value, typeof(GameLoopOrder));

				p_gameLoopOrder = value;
			}
		}

		#endregion

		/// <summary>Initializes a new <see cref="Director"/>.</summary>
		public Director()
		{
			_fpsClock = new HighResClock();

			_stateStack = new Stack<StateWrapper>();
			_devStateStack = new Stack<StateWrapper>();
			_curStateStack = new Stack<StateWrapper>();
			_limboStates = new List<StateWrapper>();

			SynchronizationContext = new QueueingSyncContext();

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

		/// <summary>Gets the application loop.</summary>
		public IEnumerable<ApplicationMainIterationResult> GetRunIterator()
		{
			if (_stateStack.Count == 0)
				throw new InvalidOperationException("No state was specified.");

			MainThread = Thread.CurrentThread;
			var originalContext = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);

			_stateChanged = true;
			Paused = false;
			FrameCount = 0;
			int frameCountForFps = 0;
			Time timeForFps = Time.Zero;
			Time timeForFpsCounter = Time.Zero;

			while ((!IsExiting) && (_stateStack.Count > 0))
			{
				UpdateStates();

				if (App.Clock != null)
					App.Clock.Poll();
				_fpsClock.Poll();

				Time time = _fpsClock.Time;
				timeForFps += _fpsClock.DeltaTime;

				frameCountForFps++;
				if (time > timeForFpsCounter + Time.FromSeconds(1))
				{
					Fps = (Time)(float)frameCountForFps / timeForFps;
					timeForFps = Time.Zero;
					frameCountForFps = 0;
					timeForFpsCounter = time;
				}

				if (DefaultCursor != null && App.Window != null)
					App.Window.Cursors.CurrentCursor = DefaultCursor;

				if (App.Audio != null)
					App.Audio.HandleEvents();

                SynchronizationContext.HandleQueue();

                UpdateStates();

				switch (GameLoopOrder)
				{
					case GameLoopOrder.InputUpdateDrawPresent:
						DoInput();
						DoUpdate();
						DoDraw();
						break;
					case GameLoopOrder.UpdateInputDrawPresent:
						DoUpdate();
						DoInput();
						DoDraw();
						break;
					case GameLoopOrder.InputDrawUpdatePresent:
						DoInput();
						DoDraw();
						DoUpdate();
						break;
					case GameLoopOrder.UpdateDrawInputPresent:
						DoUpdate();
						DoDraw();
						DoInput();
						break;
					case GameLoopOrder.DrawInputUpdatePresent:
						DoDraw();
						DoInput();
						DoUpdate();
						break;
					case GameLoopOrder.DrawUpdateInputPresent:
						DoDraw();
						DoUpdate();
						DoInput();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				FrameCount++;

				yield return new ApplicationMainIterationResult() { SuggestedSleepTime = FrameSleep };

				while (Paused && !IsExiting && (_stateStack.Count > 0))
					yield return new ApplicationMainIterationResult() { SuggestedSleepTime = FrameSleep };
			}

		    if (_stateStack.Count == 0)
		    {
		        Halfling.Logging.Logger.Log("Exiting due to no states on state stack.");
		    }

			ClearStates();
			ClearDevStates();
			UpdateStates();
            SynchronizationContext.HandleQueue();

			System.Threading.SynchronizationContext.SetSynchronizationContext(originalContext);
		}

		/// <summary>Gets the application loop, entering it starting with the specified state.</summary>
		public IEnumerable<ApplicationMainIterationResult> GetRunIterator(IAppState state)
		{
			SetState(state);

			return GetRunIterator();
		}

		/// <summary>Pushes the specified state as the bottom state, clearing out any states in the state stack.</summary>
		public Task SetState(IAppState state)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			ClearStates();

		    return PushState(state);
		}

		/// <summary>Transitions from the current top state to the specified state.</summary>
		public Task SwitchState(IAppState state)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			if (StateCount > 0)
				PopState();

		    return PushState(state);
		}

		/// <summary>Pushes a state onto the top of the state stack.</summary>
		public Task PushState(IAppState state, PopTaskMode popTaskMode = PopTaskMode.Immediate)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			var wrapper = new StateWrapper(state, popTaskMode);
			_stateStack.Push(wrapper);
			_stateChanged = true;
			state.Pushed();

		    return wrapper.CompletionSource.Task;
		}

		/// <summary>Pops the topmost state from the state stack and returns it.</summary>
		public IAppState PopState()
		{
		    var wrapper = _stateStack.Pop();
		    _stateChanged = true;
			wrapper.AppState.Popped();

		    if (wrapper.PopTaskMode == PopTaskMode.Immediate || !wrapper.EnteredStack)
		    {
		        wrapper.CompletionSource.SetResult(null);
		    }

		    return wrapper.AppState;
		}

        /// <summary>Pops the specified state, which must be the topmost state in the state stack.</summary>
        public void PopState(IAppState topState)
        {
            if (topState == null)
                throw new ArgumentNullException("topState");

            if (topState != PeekState())
                throw new InvalidOperationException(string.Format("The specified state ({0}) to pop is not the topmost state (which is {1}).", topState, PeekState()));

            PopState();
        }

		/// <summary>Pops states until the specified state is at the top.</summary>
		public void PopStatesUntil(IAppState state, bool including)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			if (including)
			{
				while (PopState() != state) ;
			}
			else
			{
				while (PeekState() != state)
					PopState();
			}
		}

        /// <summary>Tries to pop the specified state if it is the topmost state.  If it is, returns true.  If not, returns false.</summary>
        public bool TryPopState(IAppState topState)
        {
            if (topState == null)
                throw new ArgumentNullException("topState");

            if ((StateCount > 0) && (PeekState() == topState))
            {
                PopState(topState);
                return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>Peeks at the topmost state in the state stack.</summary>
		public IAppState PeekState()
		{
			return _stateStack.Peek().AppState;
		}

		/// <summary>Clears all states from the state stack.</summary>
		public void ClearStates()
		{
			while (StateCount > 0)
				PopState();
		}

		/// <summary>Returns true if the state stack contains the specified state.</summary>
		public bool ContainsState(IAppState state)
		{
			return _stateStack.Any(sw => sw.AppState == state);
		}

		/// <summary>Pushes the specified developer state as the bottom state, clearing out any states in the developer state stack.</summary>
		public Task SetDevState(IAppState state)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			ClearDevStates();

		    return PushDevState(state);
		}

		/// <summary>Transitions from the current top state to the specified state.</summary>
		public Task SwitchDevState(IAppState state)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			if (DevStateCount > 0)
				PopDevState();

			return PushDevState(state);
		}

		/// <summary>Pushes a developer state onto the top of the developer state stack.</summary>
		public Task PushDevState(IAppState state, PopTaskMode popTaskMode = PopTaskMode.Immediate)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			var wrapper = new StateWrapper(state, popTaskMode);
			_devStateStack.Push(wrapper);
			_stateChanged = true;
			state.Pushed();

			return wrapper.CompletionSource.Task;
		}

		/// <summary>Pops the topmost state from the developer state stack and returns it.</summary>
		public IAppState PopDevState()
		{
			var wrapper = _devStateStack.Pop();
			_stateChanged = true;
			wrapper.AppState.Popped();

			if (wrapper.PopTaskMode == PopTaskMode.Immediate || !wrapper.EnteredStack)
			{
				wrapper.CompletionSource.SetResult(null);
			}

			return wrapper.AppState;
		}

		/// <summary>Pops the specified state, which must be the topmost state in the developer state stack.</summary>
		public void PopDevState(IAppState topState)
		{
			if (topState == null)
				throw new ArgumentNullException("topState");

			if (topState != PeekDevState())
				throw new InvalidOperationException("The specified state to pop is not the topmost developer state.");

			PopDevState();
		}

		/// <summary>Pops states until the specified state is at the top.</summary>
		public void PopDevStatesUntil(IAppState state, bool including)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			if (including)
			{
				while (PopDevState() != state) ;
			}
			else
			{
				while (PeekDevState() != state)
					PopDevState();
			}
		}

		/// <summary>Tries to pop the specified state if it is the topmost state.  If it is, returns true.  If not, returns false.</summary>
		public bool TryPopDevState(IAppState topState)
		{
			if (topState == null)
				throw new ArgumentNullException("topState");

			if ((DevStateCount > 0) && (PeekDevState() == topState))
			{
				PopDevState(topState);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>Peeks at the topmost state in the developer state stack.</summary>
		public IAppState PeekDevState()
		{
			return _devStateStack.Peek().AppState;
		}

		/// <summary>Clears all states from the developer state stack.</summary>
		public void ClearDevStates()
		{
			while (DevStateCount > 0)
				PopDevState();
		}

		/// <summary>Returns true if the developer state stack contains the specified state.</summary>
		public bool ContainsDevState(IAppState state)
		{
			return _devStateStack.Any(sw => sw.AppState == state);
		}

		/// <summary>Polls input and lets the states handle it, starting from the topmost state.</summary>
		private void DoInput()
        {
            if (App.Input != null)
                App.Input.Poll();

            InputStarting?.Invoke(this, EventArgs.Empty);
            CallInput();
			InputEnded?.Invoke(this, EventArgs.Empty);
			UpdateStates();
		}

		/// <summary>Updates the states starting from the topmost state, then updates any state that wasn't reached but always wants to be updated.</summary>
		private void DoUpdate()
        {
            UpdateStarting?.Invoke(this, EventArgs.Empty);
            CallUpdate();

            for (int i = _limboStates.Count - 1; i >= 0; i--)
            {
                var wrapper = _limboStates[i];

                if (!wrapper.Updated)
                {
                    if (wrapper.AppState.AlwaysUpdate)
                        wrapper.AppState.Update(() => { });
                }
                else
                    wrapper.Updated = false;
            }

		    foreach (var wrapper in _curStateStack)
            {
		        if (!wrapper.Updated)
		        {
		            if (wrapper.AppState.AlwaysUpdate)
		                wrapper.AppState.Update(() => { });
		        }
		        else
		            wrapper.Updated = false;
		    }

            UpdateEnded?.Invoke(this, EventArgs.Empty);
            UpdateStates();
		}

		private void DoDraw()
		{
			if (App.Graphics != null && App.Graphics.CanRender)
			{
				using (App.Graphics.BeginDraw())
				{
                    if (App.Clock != null)
                        App.Graphics.SetFloat(BuiltinShaderConstantIDs.Time, (float)App.Clock.Time);
				    App.Graphics.SetVector2D(BuiltinShaderConstantIDs.ScreenSize, App.Window.Size);

					DrawStarting?.Invoke(this, EventArgs.Empty);
                    CallDraw();
				    DrawEnded?.Invoke(this, EventArgs.Empty);

				    DrawDebugText();
				}
			}

			UpdateStates();
		}

		private void CallInput()
		{
			if (_limboStates.Count > 0)
			{
				int i = _limboStates.Count - 1;
				StateWrapper wrapper = _limboStates[i];
				_limboStates.RemoveAt(i);
				wrapper.AppState.Input(_callInput);
				_limboStates.Add(wrapper);
			}
			else if (_curStateStack.Count > 0)
			{
				StateWrapper wrapper = _curStateStack.Pop();
				wrapper.AppState.Input(_callInput);
				_curStateStack.Push(wrapper);
			}
		}

		private void CallDraw()
		{
			if (_limboStates.Count > 0)
			{
				int i = _limboStates.Count - 1;
				StateWrapper wrapper = _limboStates[i];
				_limboStates.RemoveAt(i);
				wrapper.AppState.Draw(_callDraw);
				_limboStates.Add(wrapper);
			}
			else if (_curStateStack.Count > 0)
			{
				StateWrapper wrapper = _curStateStack.Pop();
				wrapper.AppState.Draw(_callDraw);
				_curStateStack.Push(wrapper);
			}
		}

		private void CallUpdate()
		{
			if (_limboStates.Count > 0)
			{
			    int i = _limboStates.Count - 1;
			    StateWrapper wrapper = _limboStates[i];
				_limboStates.RemoveAt(i);
				wrapper.AppState.Update(_callUpdate);
				wrapper.Updated = true;
				_limboStates.Add(wrapper);
			}
			else if (_curStateStack.Count > 0)
			{
				StateWrapper wrapper = _curStateStack.Pop();
				wrapper.AppState.Update(_callUpdate);
				wrapper.Updated = true;
				_curStateStack.Push(wrapper);
			}
		}

		private string CallGetDebugText()
		{
			if (_limboStates.Count > 0)
			{
				int i = _limboStates.Count - 1;
				StateWrapper wrapper = _limboStates[i];
				_limboStates.RemoveAt(i);
				var str = wrapper.AppState.GetDebugText(CallGetDebugText);
				_limboStates.Add(wrapper);
			    return str;
			}
			else if (_curStateStack.Count > 0)
			{
				StateWrapper wrapper = _curStateStack.Pop();
				var str = wrapper.AppState.GetDebugText(CallGetDebugText);
				_curStateStack.Push(wrapper);
			    return str;
			}

            return null;
		}

		private void DrawDebugText()
        {
            switch (this.DebugMode)
            {
                case DebugMode.FpsInCorner:
                    DynamicFont.Default.DrawText(App.Graphics, Fps.ToString("N"), IntVector2D.Zero, Color.White, new Color(0, 0, 0, .4f), (int)(16 * GuiRoot.GlobalUIScale), System.Drawing.FontStyle.Regular, 0, true);
                    break;
                case DebugMode.FpsFollowsCursor:
                    var loc = (IntVector2D)App.Mouse.Location;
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
                    DynamicFont.Default.DrawText(App.Graphics, Fps.ToString("N"), loc, Color.White, new Color(0, 0, 0, .4f), (int)(16 * GuiRoot.GlobalUIScale), System.Drawing.FontStyle.Regular, 0, true);
                    break;
                case DebugMode.Full:
                    StringBuilder debugText = new StringBuilder("");
                    debugText.Append("Director\n");
                    if (App.Clock != null)
                    {
                        debugText.Append($"  fps: {Fps:N} ({1000f / Fps:N} ms)\n");
                    }
                    debugText.Append($"  frame count: {FrameCount}\n");
                    debugText.Append($"  GC count: {GC.CollectionCount(0)}/{GC.CollectionCount(1)}/{GC.CollectionCount(2)}\n");
                    if (App.Platform != null)
                    {
                        debugText.Append(App.Platform.GetDebugText());
                    }
                    if (App.Window != null)
                    {
                        debugText.Append(App.Window.GetDebugText());
                    }
                    if (App.Graphics != null)
                    {
                        debugText.Append(App.Graphics.GetDebugText());
                    }
                    if (App.Audio != null)
                    {
                        debugText.Append(App.Audio.GetDebugText());
                    }
                    if (App.Input != null)
                    {
                        debugText.Append(App.Input.GetDebugText());
                    }
                    if (App.Clock != null)
                    {
                        debugText.Append(App.Clock.GetDebugText());
                    }
                    debugText.Append(CallGetDebugText() ?? "");
                    if (RetrievingDebugText != null)
                    {
                        DebugTextEventArgs e = new DebugTextEventArgs();
                        RetrievingDebugText(this, e);
                        debugText.Append(e.GetDebugText());
                    }

                    DynamicFont.Default.DrawText(App.Graphics, debugText.ToString(), IntVector2D.Zero, Color.White, new Color(0, 0, 0, .4f), (int)(16 * GuiRoot.GlobalUIScale), System.Drawing.FontStyle.Regular, 0, true);
                    break;
            }
		}
		#region Window Events

        private void OnRequestExit(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            
            if (!IsExiting && (_stateStack.Count > 0))
            {
                var args = new CancelEventArgs();
                ExitRequested?.Invoke(this, args);
                if (!args.Cancel)
                    Exit();
            }
        }

		/// <summary>Exits the program, doing whatever cleanup or saving is necessary beforehand.</summary>
		public void Exit()
        {
            IsExiting = true;
            Paused = false;
			Halfling.Logging.Logger.Log("Director received exit call.");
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

        ///<summary>Marshals the provided action to the main thread.</summary>
        public void ExecuteOnMainThread(Action action)
        {
            if (action is null)
                throw new ArgumentNullException(nameof(action));

			if (Thread.CurrentThread == MainThread)
            {
                action();
            }
            else
            {
                SynchronizationContext.Post(action);
            }
        }

		/// <summary>Updates the state stack, including pushing/popping states and checking for special message sending conditions.</summary>
		private void UpdateStates()
		{
            _limboStates.RemoveAll(sw =>
            {
                if (!sw.AppState.KeepInLimbo)
                {
                    if (sw.PopTaskMode == PopTaskMode.AfterLimbo)
                    {
                        sw.CompletionSource.SetResult(null);
                    }
                    return true;
                }
                return false;
            });

            if (_stateChanged)
			{
                List<StateWrapper> pushedWrappers = new List<StateWrapper>();
                List<StateWrapper> poppedWrappers = new List<StateWrapper>();
                foreach (var sw in _stateStack.Where(sw2 => !_curStateStack.Contains(sw2)).Reverse())
				{
                    pushedWrappers.Add(sw);
				}
				foreach (var sw in _devStateStack.Where(sw2 => !_curStateStack.Contains(sw2)).Reverse())
				{
					pushedWrappers.Add(sw);
				}
				var newTopState = _stateStack.Count > 0 ? _stateStack.Peek().AppState : null;
				var newTopDevState = _devStateStack.Count > 0 ? _devStateStack.Peek().AppState : null;
				foreach (var sw in _curStateStack.Where(sw2 => _stateStack.All(sw3 => sw3 != sw2) && _devStateStack.All(sw3 => sw3 != sw2)))
				{
					poppedWrappers.Add(sw);
				}
				Stack<StateWrapper> newCurStateStack = new Stack<StateWrapper>(_stateStack.Count + _devStateStack.Count);
				foreach (var sw in _devStateStack)
				{
					newCurStateStack.Push(sw);
				}
				foreach (var sw in _stateStack)
				{
					newCurStateStack.Push(sw);
				}
				_curStateStack = new Stack<StateWrapper>(newCurStateStack);

				_stateChanged = false;

				if (newTopState != _oldTopState)
				{
					_oldTopState?.DeactivatedDelayed();
				}
				if (newTopDevState != _oldTopDevState)
				{
					_oldTopDevState?.DeactivatedDelayed();
				}
				foreach (var sw in poppedWrappers)
				{
					sw.AppState.PoppedDelayed();
					if (sw.AppState.KeepInLimbo)
					{
						_limboStates.Insert(0, sw);
						if (sw.PopTaskMode == PopTaskMode.EndOfFrame)
						{
							sw.CompletionSource.SetResult(null);
						}
					}
					else if (sw.PopTaskMode != PopTaskMode.Immediate)
					{
						sw.CompletionSource.SetResult(null);
					}
				}

				foreach (var sw in pushedWrappers)
				{
				    sw.EnteredStack = true;
				    sw.AppState.PushedDelayed();
				}

				if (newTopDevState != _oldTopDevState && newTopDevState != null)
				{
					newTopDevState.ActivatedDelayed();
				}
				if (newTopState != _oldTopState && newTopState != null)
				{
					newTopState.ActivatedDelayed();
				}

				_oldTopState = newTopState;
				_oldTopDevState = newTopDevState;
			}
		}
	}
}
