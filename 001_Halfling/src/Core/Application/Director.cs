using Halfling.Gui;
using Halfling.Logging;
using Halfling.Timing;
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
using Halfling.Windows;

namespace Halfling.Application
  {
  /// <summary>
  /// The application "director", which manages the main game/application loop and the states that make up it.
  /// </summary>
  public partial class Director
    {
    /// <summary>
    /// The development state-wrapper stack.
    /// </summary>
    Stack<StateWrapper> _devStateStack;
    //States kept in limbo after being popped; they are called before the state stack.
    List<IAppState> _limboStates;
    /// <summary>
    /// The clock, used for FPS calculation.
    /// </summary>
    HighResClock _fpsClock;
    /// <summary>
    /// Called by the Update event.
    /// </summary>
    StateMethodInvoker _callUpdate;
    /// <summary>
    /// Called by the Input event.
    /// </summary>
    StateMethodInvoker _callInput;
    /// <summary>
    /// Called by the Draw event.
    /// </summary>
    StateMethodInvoker _callDraw;
    /// <summary>
    /// The previously-drawn-with state. Generated whenever states change upon update time.
    /// </summary>
    IAppState _oldTopState;
    /// <summary>
    /// The previously-drawn-with dev state. Generated whenever states change upon update time.
    /// </summary>
    IAppState _oldTopDevState;
    /// <summary>
    /// The state stack.
    /// </summary>
    Stack<StateWrapper> _stateStack;
    /// <summary>
    /// The combined-states stack.
    /// </summary>
    Stack<IAppState> _curStateStack;
    /// <summary>
    /// Whether or not the state has changed since the last update.
    /// </summary>
    bool _stateChanged;
    /// <summary>
    /// Whether or not the game is currently exiting.
    /// </summary>
    public bool IsExiting { get; private set; }
    /// <summary>
    /// The synchronization context of the game.
    /// </summary>
    public QueueingSyncContext SynchronizationContext { get; private set; }
    /// <summary>
    /// An event that is triggered when the application state is about to start the Update() method.
    /// </summary>
    public event EventHandler<EventArgs> UpdateStarting;
    /// <summary>
    /// An event that is triggered when the application state is about to end the Update() method.
    /// </summary>
    public event EventHandler<EventArgs> UpdateEnded;
    /// <summary>
    /// An event that is triggered when the application state is about to start the Input() method.
    /// </summary>
    public event EventHandler<EventArgs> InputStarting;
    /// <summary>
    /// An event that is triggered when the application state is about to end the Input() method.
    /// </summary>
    public event EventHandler<EventArgs> InputEnded;
    /// <summary>
    /// An event that is triggered when the application state is about to start the Draw() method.
    /// </summary>
    public event EventHandler<EventArgs> DrawStarting;
    /// <summary>
    /// An event that is triggered when the application state is about to end the Draw() method.
    /// </summary>
    public event EventHandler<EventArgs> DrawEnded;
    /// <summary>
    /// An event that is triggered when the debug information is retrieving debug text.
    /// </summary>
    public event EventHandler<DebugTextEventArgs> RetrievingDebugText;
    /// <summary>
    /// An event that is triggered when the application loop has been requested to exit.
    /// </summary>
    public event EventHandler<CancelEventArgs> ExitRequested;
    /// <summary>
    /// The number of states in the state stack.
    /// </summary>
    public int StateCount
      {
      get { return _stateStack.Count; }
      }
    /// <summary>
    /// The number of development states in the development-state stack.
    /// </summary>
    public int DevStateCount
      {
      get { return _devStateStack.Count; }
      }
    /// <summary>
    /// Whether or not the game is paused.
    /// </summary>
    public bool Paused { get; set; }
    /// <summary>
    /// The state debug text mode.
    /// </summary>
    public DebugMode DebugMode
      {
      get { return p_debugMode; }
      set
        {
        if (!Enum.IsDefined(typeof(DebugMode), value))
          {
          throw new InvalidEnumArgumentException(
            "value", (int)value, typeof(DebugMode));
          }
        p_debugMode = value;
        }
      }
    /// <summary>
    /// The game loop order mode.
    /// </summary>
    public GameLoopOrder GameLoopOrder
      {
      get { return p_gameLoopOrder; }
      set
        {
        if (!Enum.IsDefined(typeof(GameLoopOrder), value))
          {
          throw new InvalidEnumArgumentException(
            "value", (int)value, typeof(GameLoopOrder));
          }
        p_gameLoopOrder = value;
        }
      }
    /// <summary>
    /// Instantiates the application state director.
    /// </summary >
    public Director()
      {
      _fpsClock = new HighResClock();
      _stateStack = new Stack<StateWrapper>();
      _devStateStack = new Stack<StateWrapper>();
      _curStateStack = new Stack<IAppState>();
      _limboStates = new List<IAppState>();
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
    /// <summary>
    /// Returns an enumerator that iterates through the application loop, using a combined state stack of the state stack and development state stack.
    /// </summary>
    /// <returns>The enumerator.</returns>
    /// <exception cref="InvalidOperationException">Thrown if there are no states.</exception>
    public IEnumerable<ApplicationMainIterationResult> GetRunIterator()
      {
      if (StateCount == 0)
        {
        throw new InvalidOperationException("No state was specified.");
        }
      MainThread = Thread.CurrentThread;
      var previousContext = System.Threading.SynchronizationContext.Current;
      System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
      _stateChanged = true;
      Paused = false;
      FrameCount = 0;
      int framesThisSec = 0;
      Time timeThisSec = Time.Zero;
      Time lastFullSec = Time.Zero;
      while (!IsExiting && StateCount > 0)
        {
        UpdateStates();
        if (App.Clock != null)
          {
          App.Clock.Poll();
          }
        _fpsClock.Poll();
        var time = _fpsClock.Time;
        timeThisSec += _fpsClock.DeltaTime;
        ++framesThisSec;
        if (time > lastFullSec + Time.FromSeconds(1))
          {
          Fps = framesThisSec / timeThisSec;
          timeThisSec = Time.Zero;
          framesThisSec = 0;
          lastFullSec = time;
          }
        if (DefaultCursor != null && App.Window != null)
          {
          App.Window.Cursors.CurrentCursor = DefaultCursor;
          }
        if (App.Audio != null)
          {
          App.Audio.HandleEvents();
          }
        SynchronizationContext.HandleQueue();
        switch (GameLoopOrder)
          {
          default: throw new ArgumentOutOfRangeException();
          case GameLoopOrder.InputUpdateDrawPresent:
            {
            DoInput();
            DoUpdate();
            DoDraw();
            break;
            }
          case GameLoopOrder.UpdateInputDrawPresent:
            {
            DoUpdate();
            DoInput();
            DoDraw();
            break;
            }
          case GameLoopOrder.InputDrawUpdatePresent:
            {
            DoInput();
            DoDraw();
            DoUpdate();
            break;
            }
          case GameLoopOrder.UpdateDrawInputPresent:
            {
            DoUpdate();
            DoDraw();
            DoInput();
            break;
            }
          case GameLoopOrder.DrawInputUpdatePresent:
            {
            DoDraw();
            DoInput();
            DoUpdate();
            break;
            }
          case GameLoopOrder.DrawUpdateInputPresent:
            {
            DoDraw();
            DoUpdate();
            DoInput();
            break;
            }
          }
        FrameCount++;
        yield return new ApplicationMainIterationResult();
        while (Paused && !IsExiting && _stateStack.Count > 0)
          {
          yield return new ApplicationMainIterationResult();
          }
        }
      if (_stateStack.Count == 0)
        {
        Logger.Log("Exiting due to no states on state stack.");
        }
      ClearStates();
      ClearDevStates();
      UpdateStates();
      System.Threading.SynchronizationContext.SetSynchronizationContext(previousContext);
      }
    /// <summary>
    /// Returns an enumerator that iterates through the application loop. The state parameter is the first state to run.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <returns>The enumerator.</returns>
    public IEnumerable<ApplicationMainIterationResult> GetRunIterator(IAppState state)
      {
      SetState(state);
      return GetRunIterator();
      }
    /// <summary>
    /// Clears the state stack and pushes a new state.
    /// </summary>
    /// <param name="state">The state to push onto the new state stack.</param>
    public Task SetState(IAppState state)
      {
      ClearStates();
      return PushState(state);
      }
    /// <summary>
    /// Pops the top state and pushes another state.
    /// </summary>
    /// <param name="state">The state to push onto the state stack.</param>
    public Task SwitchState(IAppState state)
      {
      if (StateCount > 0)
        { PopState(); }
      return PushState(state);
      }
    /// <summary>
    /// Pushes a new state onto the state stack.
    /// </summary>
    /// <param name="state">The state to push onto the state stack.</param>
    public Task PushState(IAppState state)
      {
      StateWrapper wrapper = new StateWrapper(state);
      _stateStack.Push(wrapper);
      _stateChanged = true;
      return wrapper.CompletionSource.Task;
      }
    /// <summary>
    /// Pops state off the top of the stack.
    /// </summary>
    public IAppState PopState()
      {
      StateWrapper wrapper = _stateStack.Pop();
      _stateChanged = true;
      wrapper.CompletionSource.SetResult(null);
      return wrapper.AppState;
      }
    /// <summary>
    /// Pops state off the top of the stack and ensures that the specified state was the top of the stack.
    /// </summary>
    /// <param name="topState">The top state to verify we are popping.</param>
    /// <exception cref="InvalidOperationException">Thrown if the top state is not the provided state.</exception>
    public void PopState(IAppState topState)
      {
      if (topState != PeekState())
        {
        throw new InvalidOperationException(string.Format("The specified state ({0}) to pop is not the topmost state (which is {1}).", topState, PeekState()));
        }
      PopState();
      }
    /// <summary>
    /// Peeks the state at the top of the state stack.
    /// </summary>
    /// <returns>The state stack's top state.</returns>
    public IAppState PeekState()
      {
      return _stateStack.Peek().AppState;
      }
    /// <summary>
    /// Clears the state stack.
    /// </summary>
    public void ClearStates()
      {
      while (StateCount > 0)
        {
        PopState();
        }
      }
    /// <summary>
    /// Queries the state stack for the specified state.
    /// </summary>
    /// <param name="state">The state to search for.</param>
    /// <returns>A value indicating whether the state stack contains the specified state or not.</returns>
    public bool ContainsState(IAppState state)
      {
      return _stateStack.Any(sw => sw.AppState == state);
      }

    /// <summary>
    /// Clears the state stack and pushes a new state into the development state stack.
    /// </summary>
    /// <param name="state">The state to push onto the new state stack.</param>
    public Task SetDevState(IAppState state)
      {
      ClearDevStates();
      return PushDevState(state);
      }
    /// <summary>
    /// Pops the top state and pushes another state into the development state stack.
    /// </summary>
    /// <param name="state">The state to push onto the state stack.</param>
    public Task SwitchDevState(IAppState state)
      {
      if (DevStateCount > 0)
        { PopDevState(); }
      return PushDevState(state);
      }
    /// <summary>
    /// Pushes a new state onto the development state stack.
    /// </summary>
    /// <param name="state">The state to push onto the state stack.</param>
    public Task PushDevState(IAppState state)
      {
      StateWrapper wrapper = new StateWrapper(state);
      _devStateStack.Push(wrapper);
      _stateChanged = true;
      return wrapper.CompletionSource.Task;
      }
    /// <summary>
    /// Pops state off the top of the development state stack.
    /// </summary>
    public IAppState PopDevState()
      {
      StateWrapper wrapper = _devStateStack.Pop();
      _stateChanged = true;
      wrapper.CompletionSource.SetResult(null);
      return wrapper.AppState;
      }
    /// <summary>
    /// Pops state off the top of the development state stack and ensures that the specified state was the top of the stack.
    /// </summary>
    /// <param name="topState">The top state to verify we are popping.</param>
    /// <exception cref="InvalidOperationException">Thrown if the top state is not the provided state.</exception>
    public void PopDevState(IAppState topState)
      {
      if (topState != PeekDevState())
        {
        throw new InvalidOperationException("The specified state to pop is not the topmost developer state.");
        }
      PopDevState();
      }
    /// <summary>
    /// Peeks the state at the top of the development state stack.
    /// </summary>
    /// <returns>The state development state stack's top state.</returns>
    public IAppState PeekDevState()
      {
      return _devStateStack.Peek().AppState;
      }
    /// <summary>
    /// Clears the development state stack.
    /// </summary>
    public void ClearDevStates()
      {
      while (DevStateCount > 0)
        {
        PopDevState();
        }
      }
    /// <summary>
    /// Queries the development state stack for the specified state.
    /// </summary>
    /// <param name="state">The state to search for.</param>
    /// <returns>A value indicating whether the development state stack contains the specified state or not.</returns>
    public bool ContainsDevState(IAppState state)
      {
      return _devStateStack.Any(sw => sw.AppState == state);
      }
    /// <summary>
    /// Exits the game at the next loop.
    /// </summary>
    public void Exit()
      {
      IsExiting = true;
      Paused = false;
      Logger.Log("Director received exit call.");
      }
    /// <summary>
    /// Executes the specified action on the game's main thread.
    /// </summary>
    public void ExecuteOnMainThread(Action action)
      {
      if (action == null) { throw new ArgumentNullException("action"); }
      if (Thread.CurrentThread == MainThread)
        {
        action();
        }
      else
        {
        SynchronizationContext.Post(action);
        }
      }
    /// <summary>
    /// Updates the state stacks.
    /// </summary>
    void UpdateStates()
      {
      _limboStates.RemoveAll(s => !s.KeepInLimbo);
      if (_stateChanged)
        {
        List<IAppState> pushed = new List<IAppState>();
        List<IAppState> popped = new List<IAppState>();
        foreach (IAppState s in _stateStack.Select(sw => sw.AppState).Where(state => !_curStateStack.Contains(state)).Reverse())
          {
          pushed.Add(s);
          }
        foreach (IAppState s in _devStateStack.Select(sw => sw.AppState).Where(state => !_curStateStack.Contains(state)).Reverse())
          {
          pushed.Add(s);
          }
        var topState = _stateStack.Count > 0 ? _stateStack.Peek().AppState : null;
        var topDevState = _devStateStack.Count > 0 ? _devStateStack.Peek().AppState : null;
        foreach (IAppState s in _curStateStack.Where(state => _stateStack.All(sw => sw.AppState != state) && _devStateStack.All(sw => sw.AppState != state)))
          {
          popped.Add(s);
          }
        Stack<IAppState> states = new Stack<IAppState>(_stateStack.Count + _devStateStack.Count);
        foreach (StateWrapper sw in _devStateStack)
          {
          states.Push(sw.AppState);
          }
        foreach (StateWrapper sw in _stateStack)
          {
          states.Push(sw.AppState);
          }
        _curStateStack = new Stack<IAppState>(states);
        _stateChanged = false;
        if (!ReferenceEquals(topState, _oldTopState))
          { _oldTopState?.Deactivated(); }
        if (!ReferenceEquals(topDevState, _oldTopDevState))
          { _oldTopDevState?.Deactivated(); }
        foreach (IAppState s in popped)
          {
          s.Popped();
          if (s.KeepInLimbo)
            {
            _limboStates.Insert(0, s);
            }
          }
        foreach (IAppState s in pushed)
          {
          s.Pushed();
          }
        if (!ReferenceEquals(topDevState, _oldTopDevState) && topDevState != null)
          { topDevState.Activated(); }
        if (!ReferenceEquals(topState, _oldTopState) && topState != null)
          { topState.Activated(); }
        _oldTopState = topState;
        _oldTopDevState = topDevState;
        }
      }
    /// <summary>
    /// Queries state for input.
    /// </summary>
    void DoInput()
      {
      if (App.Input != null)
        {
        App.Input.Poll();
        }
      InputStarting?.Invoke(this, EventArgs.Empty);
      CallInput();
      InputEnded?.Invoke(this, EventArgs.Empty);
      }
    /// <summary>
    /// Queries stage for updating.
    /// </summary>
    void DoUpdate()
      {
      UpdateStarting?.Invoke(this, EventArgs.Empty);
      CallUpdate();
      UpdateEnded?.Invoke(this, EventArgs.Empty);
      }
    /// <summary>
    /// Queries stage for drawing.
    /// </summary>
    void DoDraw()
      {
      if (App.Graphics != null && App.Graphics.CanRender)
        {
        if (App.Clock != null)
          { App.Graphics.SetFloat(BuiltinShaderConstantIDs.Time, (float)App.Clock.Time); }
        DrawStarting?.Invoke(this, EventArgs.Empty);
        CallDraw();
        DrawEnded?.Invoke(this, EventArgs.Empty);
        DrawDebugText();
        }
      }
    /// <summary>
    /// Calls Input() on states.
    /// </summary>
    void CallInput()
      {
      if (_limboStates.Count > 0)
        {
        int i = _limboStates.Count - 1;
        var s = _limboStates[i];
        _limboStates.RemoveAt(i);
        s.Input(_callInput);
        _limboStates.Add(s);
        return;
        }
      if (_curStateStack.Count > 0)
        {
        var s = _curStateStack.Pop();
        s.Input(_callInput);
        _curStateStack.Push(s);
        }
      }
    /// <summary>
    /// Calls Draw() on states.
    /// </summary>
    void CallDraw()
      {
      if (_limboStates.Count > 0)
        {
        int i = _limboStates.Count - 1;
        var s = _limboStates[i];
        _limboStates.RemoveAt(i);
        s.Draw(_callDraw);
        _limboStates.Add(s);
        return;
        }
      if (_curStateStack.Count > 0)
        {
        var s = _curStateStack.Pop();
        s.Draw(_callDraw);
        _curStateStack.Push(s);
        }
      }
    /// <summary>
    /// Calls Update() on states.
    /// </summary>
    void CallUpdate()
      {
      if (_limboStates.Count > 0)
        {
        int i = _limboStates.Count - 1;
        var s = _limboStates[i];
        _limboStates.RemoveAt(i);
        s.Update(_callUpdate);
        _limboStates.Add(s);
        return;
        }
      if (_curStateStack.Count > 0)
        {
        var s = _curStateStack.Pop();
        s.Update(_callUpdate);
        _curStateStack.Push(s);
        }
      }
    /// <summary>
    /// Calls GetDebugText() on states.
    /// </summary>
    string CallGetDebugText()
      {
      if (_limboStates.Count > 0)
        {
        int i = _limboStates.Count - 1;
        var s = _limboStates[i];
        _limboStates.RemoveAt(i);
        string str = s.GetDebugText(CallGetDebugText);
        _limboStates.Add(s);
        return str;
        }
      if (_curStateStack.Count > 0)
        {
        var s = _curStateStack.Pop();
        string str = s.GetDebugText(CallGetDebugText);
        _curStateStack.Push(s);
        return str;
        }
      return null;
      }
    /// <summary>
    /// Draws debug text on the screen based upon run-time engine variables.
    /// </summary>
    void DrawDebugText()
      {
      switch (DebugMode)
        {
        default: { break; }
        case DebugMode.FpsInCorner:
          {
          DynamicFont.Default.DrawText(
            App.Graphics,
            Fps.ToString("N"),
            IntVector2D.Zero,
            Color.White,
            new Color(0f, 0f, 0f, 0.4f),
            (int)(16 * GuiRoot.GlobalUIScale),
            System.Drawing.FontStyle.Regular,
            0f,
            true);
          break;
          }
        case DebugMode.FpsFollowsCursor:
          {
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
          DynamicFont.Default.DrawText(
            App.Graphics,
            Fps.ToString("N"),
            loc,
            Color.White,
            new Color(0f, 0f, 0f, 0.4f),
            (int)(16 * GuiRoot.GlobalUIScale),
            System.Drawing.FontStyle.Regular,
            0f,
            true);
          break;
          }
        case DebugMode.Full:
          {
          StringBuilder builder = new StringBuilder("");
          builder.Append("Director\n");
          if (App.Clock != null)
            {
            builder.Append($"  fps: {Fps:N} ({1000f / Fps:N} ms)\n");
            }
          builder.Append($"  frame count: {FrameCount}\n");
          builder.Append(
            $"  GC count: {GC.CollectionCount(0)}/{GC.CollectionCount(1)}/{GC.CollectionCount(2)}\n");
          if (App.Window != null)
            {
            builder.Append(App.Window.GetDebugText());
            }
          if (App.Graphics != null)
            {
            builder.Append(App.Graphics.GetDebugText());
            }
          if (App.Audio != null)
            {
            builder.Append(App.Audio.GetDebugText());
            }
          if (App.Input != null)
            {
            builder.Append(App.Input.GetDebugText());
            }
          if (App.Clock != null)
            {
            builder.Append(App.Clock.GetDebugText());
            }
          builder.Append(CallGetDebugText() ?? "");
          if (RetrievingDebugText != null)
            {
            var debugArgs = new DebugTextEventArgs();
            RetrievingDebugText(this, debugArgs);
            builder.Append(debugArgs.GetDebugText());
            }
          DynamicFont.Default.DrawText(
            App.Graphics,
            builder.ToString(),
            IntVector2D.Zero,
            Color.White,
            new Color(0f, 0f, 0f, 0.4f),
            (int)(16 * GuiRoot.GlobalUIScale),
            System.Drawing.FontStyle.Regular,
            0f,
            true);
          break;
          }
        }
      }
    /// <summary>
    /// Raised from the application when an attempt is made to close it.
    /// </summary>
    void OnRequestExit(object sender, CancelEventArgs e)
      {
      e.Cancel = true;
      if (!IsExiting && _stateStack.Count > 0)
        {
        var args = new CancelEventArgs();
        ExitRequested?.Invoke(this, args);
        if (!args.Cancel)
          {
          Exit();
          }
        }
      }
    /// <summary>
    /// Raised from the application when it finishes closing.
    /// </summary>
    void OnExit(object sender, EventArgs e)
      {
      Exit();
      }
    /// <summary>
    /// Triggered when the window's focus is lost.
    /// </summary>
    void OnWindowLostFocus(object sender, EventArgs e)
      {
      if (AutoPause)
        {
        Paused = true;
        }
      }
    /// <summary>
    /// Triggered when the window's focus is gained.
    /// </summary>
    void OnWindowGainedFocus(object sender, EventArgs e)
      {
      if (AutoPause)
        {
        Paused = false;
        }
      }

    private partial class StateWrapper
      {
      public StateWrapper(IAppState state)
        {
        CompletionSource = new TaskCompletionSource<object>();
        AppState = state;
        }
      }
    }
  }
