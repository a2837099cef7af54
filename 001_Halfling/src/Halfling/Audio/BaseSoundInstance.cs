/*
 * Provides the shared lifecycle and position-callback logic for sound instances, with subclasses
 * supplying StopImpl and ReleaseToManagerImpl. Stop and Release both run under _lockObj, and
 * ReleaseToManager runs from whichever of them leaves the instance stopped with a retain count of
 * zero. Position callbacks and UntilPosition waiters share one list kept sorted by position, and a
 * subclass drives them by passing its previous and current playback positions to
 * InvokePositionCallbacks.
 */
using Halfling.Async;
using Halfling.Performance;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Halfling.Audio
{
	/// <summary>
	/// Base class for <see cref="SoundInstance"/> implementations.
	/// </summary>
	public abstract partial class BaseSoundInstance : SoundInstance
	{
		#region Public Interface

		#region SoundInstance Implementation

		public sealed override event EventHandler<EventArgs> Stopped;
		public sealed override void Stop()
		{
			lock (_lockObj)
			{
				// Returning early keeps a repeated Stop from calling StopImpl, raising Stopped or
				// releasing again.
				if (IsStopped) return;

				StopImpl();
				_stoppedTasks?.Increment(1);
				Stopped?.Invoke(this, EventArgs.Empty);


				// While Retain calls are outstanding, the hand-back is deferred to the Release
				// that brings the count back to zero.
				if (_retainCount <= 0)
				{
					ReleaseToManager();
				}
			}
		}


		public sealed override void Retain()
		{
			lock (_lockObj)
			{
				++_retainCount;
			}
		}
		public sealed override void Release()
		{
			lock (_lockObj)
			{
				// An unmatched Release throws here, before the count changes.
				if (_retainCount <= 0) throw new InvalidOperationException("Cannot lower the retain count past zero.");
				--_retainCount;

				if (_retainCount <= 0 && IsStopped)
				{
					ReleaseToManager();
				}
			}
		}


		public sealed override Task UntilStopped()
		{
			lock (_lockObj)
			{
				if (IsStopped)
				{
					// A stopped instance gets an already completed task, since no later stop would
					// complete it.
					var source = new TaskCompletionSource<object>();
					source.SetResult(null);
					return source.Task;
				}

				if (_stoppedTasks == null)
				{
					_stoppedTasks = new CountingIntTaskManager<object>();
				}

				return _stoppedTasks.CreateTask();
			}
		}

		public sealed override void AddPositionCallback(Time pos, EventHandler<EventArgs> callback,
														bool fireOnce = false)
		{
			if (_posCallbacks == null)
			{
				_posCallbacks = new List<PosCallback>();
			}

			var cb = new PosCallback(pos, callback, fireOnce);
			int index = _posCallbacks.BinarySearch(cb);
			// A negative BinarySearch result is the complement of the insertion index, so for
			// positions [1s, 3s] a new 2s entry gives -2, then ~(-2) = 1, which keeps the list
			// sorted.
			if (index < 0) index = ~index;
			_posCallbacks.Insert(index, cb);
		}
		public sealed override Task UntilPosition(Time pos)
		{
			var source = new TaskCompletionSource<object>();
			var cb = new PosCallback(pos, source);

			if (_posCallbacks == null)
			{
				_posCallbacks = new List<PosCallback>();
			}

			int index = _posCallbacks.BinarySearch(cb);
			if (index < 0) index = ~index;
			_posCallbacks.Insert(index, cb);

			return source.Task;
		}
		#endregion
		#endregion


		private void ReleaseToManager()
		{
			// Dropping subscribers and cancelling pending tasks means no waiter is left hanging
			// once the instance goes back to the manager.
			Stopped = null;
			_stoppedTasks?.CancelAll();

			if (_posCallbacks != null)
			{
				foreach (PosCallback cb in _posCallbacks)
				{
					cb.CompletionSource?.SetCanceled();
				}

				_posCallbacks.Clear();
			}

			ReleaseToManagerImpl();
		}


		/// <summary>
		/// Polls the current position and invokes any callbacks as necessary
		/// (i.e. the playback time has passed the callbacks' time, at which point callbacks are fired once).
		/// Will correctly handle loops.
		/// </summary>
		protected void InvokePositionCallbacks(Time prevPos, Time curPos)
		{
			if (_posCallbacks == null) return;

			// A backward move is a loop: 9s to 1s is handled as (9s, Max] and then (Min, 1s].
			if (curPos < prevPos)
			{
				InvokePositionCallbacks(prevPos, Time.MaxValue);
				InvokePositionCallbacks(Time.MinValue, curPos);
				return;
			}

			for (int i = 0; i < _posCallbacks.Count; ++i)
			{
				PosCallback cb = _posCallbacks[i];
				// The range is (prevPos, curPos], so with 2s to 3s a callback at 3s fires and one
				// at 2s is skipped, having fired on the earlier poll.
				if (cb.Position <= prevPos || cb.Position > curPos) continue;


				cb.Callback?.Invoke(this, EventArgs.Empty);
				cb.CompletionSource?.SetResult(null);

				if (cb.RemoveAfterCalled)
				{
					// Decrementing i stops the entry that shifts into slot i from being skipped.
					_posCallbacks.RemoveAt(i--);
				}
			}
		}


		protected BaseSoundInstance()
		{
			_lockObj = new LockObject();
		}


		private partial struct PosCallback : IComparable<PosCallback>
		{
			public PosCallback(Time position, EventHandler<EventArgs> callback, bool removeAfterCalled)
			{
				Position = position;
				Callback = callback;
				CompletionSource = null;
				RemoveAfterCalled = removeAfterCalled;
			}
			public PosCallback(Time position, TaskCompletionSource<object> completionSource)
			{
				Position = position;
				Callback = null;
				CompletionSource = completionSource;
				// Completion-source entries are always removed, because a TaskCompletionSource can
				// be completed only once.
				RemoveAfterCalled = true;
			}

			public int CompareTo(PosCallback other) { return Position.CompareTo(other.Position); }
		}
	}
}
