/*
 * Runs a frame loop over two stacks of states, ordinary and developer, and drives the window,
 * input devices, renderer and debug overlay on each frame. Push, pop and clear calls only edit the
 * stacks and set a changed flag. UpdateStates applies those edits at the start of the next frame:
 * it rebuilds a combined stack with developer states above ordinary ones and fires the states'
 * Popped, Deactivated, Activated and Pushed callbacks. Input, draw and update then start at the
 * topmost state, which receives a delegate to reach the state below it. Window events pause,
 * resume and end the loop.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling.Application
{
	public class Controller
	{
		#region Event Interface
		/// <summary>
		/// Raised only in DebugMode.Full while the overlay is drawn; handlers add text to the args,
		/// and that text is appended after the states' own debug text.
		/// </summary>
		public event EventHandler<DebugTextEventArgs> RetrievingDebugText;
		
		public event EventHandler<EventArgs> UpdateStarting;

		public event EventHandler<EventArgs> UpdateEnded;

		public event EventHandler<EventArgs> InputStarting;

		public event EventHandler<EventArgs> InputEnded;

		public event EventHandler<EventArgs> DrawStarting;

		public event EventHandler<EventArgs> DrawEnded;

		/// <summary>
		/// Raised when the window is closing while ordinary states remain and Exit has not been
		/// called; setting Cancel keeps the window open.
		/// </summary>
		public event EventHandler<CancelEventArgs> ExitRequested;
		#endregion

		#region Properties
		public int StateCount
		{
			get
			{
				return this._stateStack.Count;
			}
		}

		public int DevStateCount
		{
			get
			{
				return this._devStateStack.Count;
			}
		}

		public DebugMode DebugMode { get; set; }

		public bool AutoPause { get; set; }

		/// <summary>
		/// Handed back in each ApplicationMainIterationResult that is yielded after a full frame.
		/// </summary>
		public Time FrameSleep { get; set; }

		/// <summary>
		/// Counts completed frames since the run iterator started; unlike the local counter in
		/// GetRunIterator, it is not reset for each FPS window.
		/// </summary>
		public int FrameCount { get; private set; }

		public float Fps { get; private set; }

		public bool IsExitting { get; private set; }

		/// <summary>
		/// Changed by window focus events only when AutoPause is on; while it is true, the run
		/// iterator yields idle results without running frames.
		/// </summary>
		public bool Paused { get; private set; }

		public Cursor DefaultCursor { get; set; }
		#endregion

		private readonly Clock _fpsClock = new HighResClock();
		private readonly Stack<StateWrapper> _stateStack = new Stack<StateWrapper>();
		private readonly Stack<StateWrapper> _devStateStack = new Stack<StateWrapper>();
		
		/// <summary>
		/// Top states as of the last UpdateStates, compared with the new tops to decide whether
		/// Deactivated and Activated must fire.
		/// </summary>
		private IState _oldTopState;
		private IState _oldTopDevState;
		/// <summary>
		/// Snapshot of both stacks that the per-frame calls walk, with developer states above
		/// ordinary ones; it is only rebuilt in UpdateStates, so stack edits made during a frame
		/// take effect on the next frame.
		/// </summary>
		private Stack<IState> _curStateStack = new Stack<IState>();
		private bool _stateChanged;
	
		/// <summary>
		/// App.Window is dereferenced here, so a window must exist before the controller is built;
		/// minimizing or deactivating counts as losing focus, and restoring or activating counts as
		/// regaining it.
		/// </summary>
		public Controller(DebugMode debugMode = DebugMode.None, bool autoPause = false)
		{
			this.DebugMode = debugMode;

			this.AutoPause = autoPause;

			App.Window.Minimized += this.OnWindowLostFocus;
			App.Window.Restored += this.OnWindowGainedFocus;
			App.Window.Closing += this.OnRequestExit;
			App.Window.Closed += this.OnExit;
			App.Window.Activated += this.OnWindowGainedFocus;
			App.Window.Deactivated += this.OnWindowLostFocus;
		}

		/// <summary>
		/// Each iteration runs one frame and yields, and the caller advances it. The loop ends on
		/// Exit or when the ordinary stack empties, even if developer states remain.
		/// </summary>
		public IEnumerable<ApplicationMainIterationResult> GetRunIterator()
		{
			// Because this is an iterator, the check throws on the first MoveNext, not when the
			// method is called.
			if (this._stateStack.Count == 0)
			{
				throw new InvalidOperationException("No state was specified.");
			}

			// Forces the first UpdateStates to build the combined stack and fire the initial
			// callbacks.
			this._stateChanged = true;
			this.Paused = false;

			this.FrameCount = 0;
			var frameCount = 0;
			var frameCountTime = Time.Zero;
			var lastFpsCalcTime = Time.Zero;

			while (!IsExitting && this._stateStack.Count > 0)
			{
				// Runs before polling, so pushes and pops made during the previous frame take
				// effect in this frame.
				this.UpdateStates();

				if (App.Clock != null)
					App.Clock.Poll();

				if (App.Mouse != null)
					App.Mouse.Poll();

				if (App.Keyboard != null)
					App.Keyboard.Poll();

				if (App.TouchSurface != null)
					App.TouchSurface.Poll();

				this._fpsClock.Poll();
				var time = this._fpsClock.Time;

				frameCountTime += this._fpsClock.DeltaTime;
				frameCount++;

				// Calculate FPS roughly every second.
				if (time > lastFpsCalcTime + Time.FromSeconds(1))
				{
					// Averages over the whole window rather than the last frame: 61 frames that
					// accumulate 1.02 s of delta time give 61 / 1.02 ≈ 59.8.
					this.Fps = frameCount / frameCountTime.Seconds;
					frameCountTime = Time.Zero;
					frameCount = 0;
					lastFpsCalcTime = time;
				}

				// We do this here because input devices may override the cursor when 'Input' is called for the first time.
				if (this.DefaultCursor != null && App.Window != null)
					App.Window.Cursor = this.DefaultCursor;

				if (App.Squawker != null)
					App.Squawker.HandleEvents();

				this.InvokeInputStarting();
				this.CallInput();
				this.InvokeInputEnded();

				// Drawing needs a renderer that reports it can render, while input and update run
				// regardless; drawing happens before Update, so each frame shows the state as left
				// by the previous update.
				if (App.Renderer != null)
				{
					App.Renderer.BeginFrame();

					if (App.Renderer.CanRender)
					{
						if (App.Clock != null)
							App.Renderer.SetFloat("_time", App.Clock.Time);

						this.InvokeDrawStarting();
						this.CallDraw();
						this.InvokeDrawEnded();

						this.DrawDebugText();

						App.Renderer.EndFrame();
					}
				}

				this.InvokeUpdateStarting();
				this.CallUpdate();
				this.InvokeUpdateEnded();

				this.FrameCount++;

				yield return new ApplicationMainIterationResult(this.FrameSleep);

				// No frames run while paused; the iterator yields results carrying 0.1 until it is
				// unpaused, exited or the ordinary stack empties.
				while (this.Paused && !this.IsExitting && this._stateStack.Count > 0)
					yield return new ApplicationMainIterationResult(0.1f);
			}

			// Popping everything and running UpdateStates once more delivers Popped and
			// Deactivated to the remaining states before the iterator finishes.
			this.ClearStates();
			this.ClearDevStates();
			this.UpdateStates();
		}
		
		/// <summary>
		/// SetState runs immediately and clears existing states, while the returned iterator only
		/// starts when it is enumerated.
		/// </summary>
		public IEnumerable<ApplicationMainIterationResult> GetRunIterator(IState state)
		{
			this.SetState(state);
			return this.GetRunIterator();
		}

		#region State Management
		
		/// <summary>
		/// The returned task completes when this state is popped, including by a later clear.
		/// </summary>
		public Task SetState(IState state)
		{
			this.ClearStates();
			return this.PushState(state);
		}

		/// <summary>
		/// Replaces the top state, or simply pushes when the stack is empty; the replaced state's
		/// task completes.
		/// </summary>
		public Task SwitchState(IState state)
		{
			if (this.StateCount > 0)
				this.PopState();
			return this.PushState(state);
		}

		public Task PushState(IState state)
		{
			var sw = new StateWrapper(state);
			this._stateStack.Push(sw);
			this._stateChanged = true;
			return sw.CompletionSource.Task;
		}

		/// <summary>
		/// Stack.Pop throws InvalidOperationException when the stack is empty. The state's task
		/// completes at once, but its Popped callback waits for the next UpdateStates.
		/// </summary>
		public IState PopState()
		{
			var sw = this._stateStack.Pop();

			this._stateChanged = true;
			
			sw.CompletionSource.SetResult(null);
		
			return sw.State;
		}

		/// <summary>
		/// Compares by reference with the current top and throws if they differ; an empty stack
		/// throws from Peek.
		/// </summary>
		public void PopState(IState topState)
		{
			if (topState != this.PeekState())
			{
				throw new InvalidOperationException("The specified state to pop is not the topmost state.");
			}
			this.PopState();
		}

		/// <summary>
		/// Throws when the ordinary stack is empty.
		/// </summary>
		public IState PeekState()
		{
			return this._stateStack.Peek().State;
		}

		public void ClearStates()
		{
			while (this.StateCount > 0)
			{
				this.PopState();
			}
		}

		public bool ContainsState(IState state)
		{
			return this._stateStack.Any(sw => sw.State == state);
		}

		/// <summary>
		/// Developer states mirror the ordinary ones but sit above all ordinary states in the
		/// combined stack, so they receive input, draw and update first.
		/// </summary>
		public Task SetDevState(IState state)
		{
			this.ClearDevStates();
			return this.PushDevState(state);
		}

		public Task SwitchDevState(IState state)
		{
			if (this.DevStateCount > 0)
				this.PopDevState();
			return this.PushDevState(state);
		}
		
		public Task PushDevState(IState state)
		{
			var sw = new StateWrapper(state);
			this._devStateStack.Push(sw);
			this._stateChanged = true;
			return sw.CompletionSource.Task;
		}

		public IState PopDevState()
		{
			var sw = this._devStateStack.Pop();

			this._stateChanged = true;
			
			sw.CompletionSource.SetResult(null);
		
			return sw.State;
		}

		public void PopDevState(IState topState)
		{
			if (topState != this.PeekDevState())
			{
				throw new InvalidOperationException("The specified state to pop is not the topmost developer state.");
			}
			this.PopDevState();
		}

		public IState PeekDevState()
		{
			return this._devStateStack.Peek().State;
		}

		public void ClearDevStates()
		{
			while (this.DevStateCount > 0)
			{
				this.PopDevState();
			}
		}

		public bool ContainsDevState(IState state)
		{
			return this._devStateStack.Any(sw => sw.State == state);
		}

		/// <summary>
		/// Clearing Paused ends the pause wait in the run iterator, so the loop can see IsExitting.
		/// </summary>
		public void Exit()
		{
			this.IsExitting = true;
			this.Paused = false;
		}
		#endregion

		/// <summary>
		/// Diffs the stacks against the last snapshot; a state present both before and after, even
		/// if it was popped and re-pushed in between, gets neither Popped nor Pushed.
		/// </summary>
		private void UpdateStates()
		{
			if (this._stateChanged)
			{
				var pushed = new List<IState>();
				var popped = new List<IState>();
				
				// Stack enumeration runs from the top, so Reverse makes new states receive Pushed
				// from the bottom up.
				foreach (var state in this._stateStack.Select(sw => sw.State).Where(s => !this._curStateStack.Contains(s)).Reverse())
				{
					pushed.Add(state);
				}
				foreach (var state in this._devStateStack.Select(sw => sw.State).Where(s => !this._curStateStack.Contains(s)).Reverse())
				{
					pushed.Add(state);
				}
				
				var newTopState = this._stateStack.Count > 0 ? this._stateStack.Peek().State : null;
				var newTopDevState = this._devStateStack.Count > 0 ? this._devStateStack.Peek().State : null;

				foreach (var state in this._curStateStack.Where(s => this._stateStack.All(sw => sw.State != s) && this._devStateStack.All(sw => sw.State != s)))
				{
					popped.Add(state);
				}
				
				// Example: ordinary A under B plus developer D; pushing D, B, A leaves A on top of
				// newStack, and copying through the enumerable constructor reverses again, giving
				// D on top, then B, then A.
				var newStack = new Stack<IState>(this._stateStack.Count + this._devStateStack.Count);

				foreach (var sw in this._devStateStack)
				{
					newStack.Push(sw.State);
				}
				foreach (var sw in this._stateStack)
				{
					newStack.Push(sw.State);
				}

				this._curStateStack = new Stack<IState>(newStack);
				// The snapshot and flag are settled before the callbacks, so a callback that
				// pushes or pops sets the flag again and is applied on the next frame.
				this._stateChanged = false;
				
				// Callbacks fire in this order: Popped, then deactivation of the old top and
				// activation of the new one, then Pushed.
				foreach (var state in popped)
				{
					state.Popped();
				}

				if (newTopState != this._oldTopState)
				{
					if (this._oldTopState != null)
					{
						this._oldTopState.Deactivated();
					}
					if (newTopState != null)
					{
						newTopState.Activated();
					}
					this._oldTopState = newTopState;
				}

				if (newTopDevState != this._oldTopDevState)
				{
					if (this._oldTopDevState != null)
					{
						this._oldTopDevState.Deactivated();
					}
					if (newTopDevState != null)
					{
						newTopDevState.Activated();
					}
					this._oldTopDevState = newTopDevState;
				}
				
				foreach (var state in pushed)
				{
					state.Pushed();
				}
			}
		}

		/// <summary>
		/// Takes the top state out of the snapshot and hands it CallInput as its parent delegate,
		/// so invoking the delegate runs the next state down; a state that never invokes it hides
		/// all lower states. Pushing the state back afterwards restores the snapshot.
		/// </summary>
		private void CallInput()
		{
			if (this._curStateStack.Count > 0)
			{
				var state = this._curStateStack.Pop();
				state.Input(this.CallInput);
				this._curStateStack.Push(state);
			}
		}

		/// <summary>
		/// Same chain as CallInput, for drawing.
		/// </summary>
		private void CallDraw()
		{
			if (this._curStateStack.Count > 0)
			{
				var state = this._curStateStack.Pop();
				state.Draw(this.CallDraw);
				this._curStateStack.Push(state);
			}
		}

		/// <summary>
		/// Same chain as CallInput, for updating.
		/// </summary>
		private void CallUpdate()
		{
			if (this._curStateStack.Count > 0)
			{
				var state = this._curStateStack.Pop();
				state.Update(this.CallUpdate);
				this._curStateStack.Push(state);
			}
		}

		/// <summary>
		/// Returns null below the bottom state; DrawDebugText replaces that with an empty string.
		/// </summary>
		private string CallGetDebugText()
		{
			if (this._curStateStack.Count > 0)
			{
				var state = this._curStateStack.Pop();
				var text = state.GetDebugText(this.CallGetDebugText);
				this._curStateStack.Push(state);
				return text;
			}
			return null;
		}

		private void DrawDebugText()
		{
			switch (this.DebugMode)
			{
				case DebugMode.None:
					// Do nothing.
					return;
				// Before the first FPS measurement, Fps is 0, and 1000f / 0 gives float infinity
				// rather than throwing.
				case DebugMode.FpsInCorner:
					App.DefaultFont.DrawText(
						App.Renderer,
						"FPS: " + this.Fps.ToString("N") + " (" + (1000f / this.Fps).ToString("N") + " ms)",
						IntVector2D.Zero,
						Color.White,
						new Color(0f, 0f, 0f, 0.4f),
						16);
					break;
				case DebugMode.FpsFollowsCursor:
					// The text is offset from the pointer by the cursor's size, or by 32 pixels on
					// each axis when there is no window.
					var vector = App.Mouse.Location;
					if (App.Window != null)
					{
						vector.X += App.Window.Cursor.Size.X;
						vector.Y += App.Window.Cursor.Size.Y;
					}
					else
					{
						vector.X += 32;
						vector.Y += 32;
					}
					App.DefaultFont.DrawText(
						App.Renderer,
						this.Fps.ToString("N"),
						vector,
						Color.White,
						new Color(0f, 0f, 0f, 0.4f),
						16);
					break;
				case DebugMode.Full:
					var sb = new System.Text.StringBuilder("");

					sb.Append("Controller\n");
					if (App.Clock != null)
						sb.Append("  fps: " + this.Fps.ToString("N") + " (" + (1000f / this.Fps).ToString("N") + " ms)\n");
					sb.Append("  frame count: " + this.FrameCount + "\n");
					// Collection counts for generations 0, 1 and 2, separated by slashes.
					sb.Append("  GC count: " + GC.CollectionCount(0) + "/" + GC.CollectionCount(1) + "/" + GC.CollectionCount(2) + "\n");
					
					if (App.Window != null)
						sb.Append(App.Window.GetDebugText());
					if (App.Renderer != null)
						sb.Append(App.Renderer.GetDebugText());
					if (App.Squawker != null)
						sb.Append(App.Squawker.GetDebugText());
					if (App.Mouse != null)
						sb.Append(App.Mouse.GetDebugText());
					if (App.Keyboard != null)
						sb.Append(App.Keyboard.GetDebugText());
					if (App.TouchSurface != null)
						sb.Append(App.TouchSurface.GetDebugText());
					if (App.Clock != null)
						sb.Append(App.Clock.GetDebugText());

					// State text is gathered from the top of the combined stack downwards, as far
					// as each state forwards to its parent.
					sb.Append(this.CallGetDebugText() ?? "");

					sb.Append(this.InvokeRetrievingDebugText());

					App.DefaultFont.DrawText(
						App.Renderer,
						sb.ToString(),
						IntVector2D.Zero,
						Color.White,
						new Color(0f, 0f, 0f, 0.4f),
						16);
					break;
			}
		}

		#region Window callbacks
		/// <summary>
		/// Closing is allowed without asking when already exiting or when no ordinary state
		/// remains; otherwise ExitRequested handlers decide.
		/// </summary>
		private void OnRequestExit(object sender, CancelEventArgs e)
		{
			if (this.IsExitting)
			{
				e.Cancel = false;
				return;
			}

			if (this._stateStack.Count == 0)
			{
				e.Cancel = false;
				return;
			}

			var cancel = false;
			this.InvokeExitRequested(ref cancel);
			e.Cancel = cancel;
		}

		/// <summary>
		/// After the window closes, the loop stops at the end of the current frame or pause wait.
		/// </summary>
		private void OnExit(object sender, EventArgs e)
		{
			this.Exit();
		}

		/// <summary>
		/// Also wired to Minimized; has no effect unless AutoPause is set.
		/// </summary>
		private void OnWindowLostFocus(object sender, EventArgs e)
		{
			if (this.AutoPause)
			{
				this.Paused = true;
			}
		}

		private void OnWindowGainedFocus(object sender, EventArgs e)
		{
			if (this.AutoPause)
			{
				this.Paused = false;
			}
		}
		#endregion

		private string InvokeRetrievingDebugText()
		{
			if (this.RetrievingDebugText != null)
			{
				var args = new DebugTextEventArgs();
				this.RetrievingDebugText(this, args);
				return args.GetDebugText();
			}
			return "";
		}

		private void InvokeUpdateStarting()
		{
			if (this.UpdateStarting != null)
				this.UpdateStarting(this, EventArgs.Empty);
		}

		private void InvokeUpdateEnded()
		{
			if (this.UpdateEnded != null)
				this.UpdateEnded(this, EventArgs.Empty);
		}

		private void InvokeInputStarting()
		{
			if (this.InputStarting != null)
				this.InputStarting(this, EventArgs.Empty);
		}

		private void InvokeInputEnded()
		{
			if (this.InputEnded != null)
				this.InputEnded(this, EventArgs.Empty);
		}

		private void InvokeDrawStarting()
		{
			if (this.DrawStarting != null)
				this.DrawStarting(this, EventArgs.Empty);
		}

		private void InvokeDrawEnded()
		{
			if (this.DrawEnded != null)
				this.DrawEnded(this, EventArgs.Empty);
		}

		/// <summary>
		/// Cancel stays false when no handler is attached.
		/// </summary>
		private void InvokeExitRequested(ref bool cancel)
		{
			var e = new CancelEventArgs();
			if (this.ExitRequested != null)
				this.ExitRequested(this, e);
			cancel = e.Cancel;
		}

		/// <summary>
		/// Pairs a state with a completion source whose task is returned on push and resolved with
		/// null when the state is popped.
		/// </summary>
		private class StateWrapper
		{
			public readonly IState State;

			public readonly TaskCompletionSource<object> CompletionSource = new TaskCompletionSource<object>();

			public StateWrapper(IState state)
			{
				this.State = state;
			}
		}
	}
}
