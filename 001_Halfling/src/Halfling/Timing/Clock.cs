using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Halfling.Timing
{
	/// <summary>
	/// Base of every clock: keeps a time that advances each time the clock is polled, and completes the tasks that
	/// wait for a point in that time.
	/// </summary>
	public abstract class Clock : IDisposable
	{
		#region Fields

		private readonly List<KeyValuePair<Time, TaskCompletionSource<object>>> _waiters = new List<KeyValuePair<Time, TaskCompletionSource<object>>>();

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the total time of this clock.
		/// </summary>
		public abstract Time Time { get; set; }

		/// <summary>
		/// Gets the time that passed between the last two polls.
		/// </summary>
		public abstract Time DeltaTime { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Advances the clock, then completes the tasks whose time has come.
		/// </summary>
		public void Poll()
		{
			DoPoll();

			if (_waiters.Count == 0)
				return;

			Time now = Time;
			List<TaskCompletionSource<object>> due = null;
			for (int i = _waiters.Count - 1; i >= 0; i--)
			{
				if (_waiters[i].Key <= now)
				{
					if (due == null) due = new List<TaskCompletionSource<object>>();
					due.Add(_waiters[i].Value);
					_waiters.RemoveAt(i);
				}
			}

			if (due != null)
			{
				for (int i = due.Count - 1; i >= 0; i--)
					due[i].SetResult(null);
			}
		}

		/// <summary>
		/// Returns a task that completes on the first poll at which the clock's time has reached the given time.
		/// </summary>
		public Task UntilTime(Time time)
		{
			if (time <= Time)
				return Task.FromResult<object>(null);

			var tcs = new TaskCompletionSource<object>();
			_waiters.Add(new KeyValuePair<Time, TaskCompletionSource<object>>(time, tcs));
			return tcs.Task;
		}

		/// <summary>
		/// Returns a task that completes once the given amount of this clock's time has passed.
		/// </summary>
		public Task UntilElapsed(Time elapsed)
		{
			return UntilTime(Time + elapsed);
		}

		/// <summary>
		/// Gets text about the clock for the debug display.
		/// </summary>
		public abstract string GetDebugText();

		/// <summary>
		/// Advances the clock's time.
		/// </summary>
		protected abstract void DoPoll();

		/// <summary>
		/// Releases the clock.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the clock; tasks still waiting on it are cancelled.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var waiter in _waiters)
					waiter.Value.TrySetCanceled();
				_waiters.Clear();
			}
		}

		#endregion
	}
}
