using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Timing;
using Halfling.Performance;

namespace Halfling.Audio
{
	/// <summary>
	/// A base for SoundInstances.
	/// </summary>
	public abstract partial class BaseSoundInstance : SoundInstance
	{
		private partial struct PosCallback
		{
			public PosCallback(Halfling.Timing.Time position, EventHandler<EventArgs> callback, bool removeAfterCalled)
			{
				Position = position;
				Callback = callback;
				CompletionSource = null;
				RemoveAfterCalled = removeAfterCalled;
			}
			public PosCallback(Halfling.Timing.Time position, TaskCompletionSource<object> completionSource)
			{
				Position = position;
				Callback = null;
				CompletionSource = completionSource;
				RemoveAfterCalled = true;
			}

			public int CompareTo(PosCallback other)
			{
				return Position.CompareTo(other.Position);
			}
		}

		/// <summary>
		/// Invoked when this SoundInstance is stopped.
		/// </summary>
		public sealed override event EventHandler<EventArgs> Stopped;

		public sealed override void Stop()
		{
			lock (_lockObj)
			{
				if (IsStopped)
					return;
				StopImpl();
				_stoppedTasks?.Increment();
				Stopped?.Invoke(this, EventArgs.Empty);
				if (_retainCount <= 0)
					ReleaseToManager();
			}
		}

		/// <summary>
		/// Retains this SoundInstance.
		/// <p/>Retains increment the RetainCount, and the RetainCount tells us whether to release it back to the audio manager.
		/// </summary>
		public sealed override void Retain()
		{
			lock (_lockObj)
			{
				_retainCount++;
			}
		}

		/// <summary>
		/// Release, or unretain, this SoundInstance.
		/// <p/>Releases lower the RetainCount, and when a SoundInstance is stopped and its RetainCount is zero, it is released back to the AudioManager.
		/// </summary>
		public sealed override void Release()
		{
			lock (_lockObj)
			{
				if (_retainCount <= 0)
					throw new InvalidOperationException("Cannot lower the retain count past zero.");
				_retainCount--;
				if (_retainCount <= 0 && IsStopped)
					ReleaseToManager();
			}
		}

		/// <summary>
		/// Creates a task that will complete once the sound is stopped.
		/// </summary>
		public sealed override Task UntilStopped()
		{
			lock (_lockObj)
			{
				if (IsStopped)
				{
					TaskCompletionSource<object> completionSrc = new TaskCompletionSource<object>();
					completionSrc.SetResult(null);
					return completionSrc.Task;
				}

				if (_stoppedTasks == null)
					_stoppedTasks = new CountingIntTaskManager<object>();
				return _stoppedTasks.CreateTask();
			}
		}

		public sealed override void AddPositionCallback(Halfling.Timing.Time pos, EventHandler<EventArgs> callback, bool fireOnce = false)
		{
			if (_posCallbacks == null)
				_posCallbacks = new List<PosCallback>();
			
			PosCallback posCallback = new PosCallback(pos, callback, fireOnce);
			int index = _posCallbacks.BinarySearch(posCallback);
			if (index < 0)
				index = ~index;
			_posCallbacks.Insert(index, posCallback);
		}

		/// <summary>
		/// Creates a task that will complete once the sound passes the specified position.
		/// </summary>
		/// <param name="pos">The position to wait until.</param>
		public sealed override Task UntilPosition(Halfling.Timing.Time pos)
		{
			TaskCompletionSource<object> completionSrc = new TaskCompletionSource<object>();

			if (_posCallbacks == null)
				_posCallbacks = new List<PosCallback>();

			PosCallback posCallback = new PosCallback(pos, completionSrc);
			int index = _posCallbacks.BinarySearch(posCallback);
			if (index < 0)
				index = ~index;
			_posCallbacks.Insert(index, posCallback);

			return completionSrc.Task;
		}

		private void ReleaseToManager()
		{
			Stopped = null;

			_stoppedTasks?.CancelAll();

			// _posCallbacks stuff
			if (_posCallbacks != null)
			{
				foreach (var posCall in _posCallbacks)
				{
					posCall.CompletionSource?.SetCanceled();
				}
				_posCallbacks.Clear();
			}

			ReleaseToManagerImpl();
		}

		protected void InvokePositionCallbacks(Halfling.Timing.Time prevPos, Halfling.Timing.Time curPos)
		{
			if (_posCallbacks == null)
				return;

			if (curPos < prevPos)
			{
				InvokePositionCallbacks(prevPos, Halfling.Timing.Time.MaxValue);
				InvokePositionCallbacks(Halfling.Timing.Time.MinValue, curPos);
			}
			else
			{
				for (int i = 0; i < _posCallbacks.Count; i++)
				{
					PosCallback posCallback = _posCallbacks[i];
					if (posCallback.Position > prevPos && posCallback.Position <= curPos)
					{
						posCallback.Callback?.Invoke(this, EventArgs.Empty);
						posCallback.CompletionSource?.SetResult(null);

						if (posCallback.RemoveAfterCalled)
						{
							_posCallbacks.RemoveAt(i);
							i--;
						}
					}
				}
			}
		}

		protected BaseSoundInstance()
		{
			_lockObj = new LockObject();
		}
	}
}
