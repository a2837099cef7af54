/*
 * Lets any number of callers await a shared signal: each UntilResumed call registers a fresh
 * completion source, and Resume completes every source registered so far, passing a result in the
 * generic form and none in the plain form. Waiters that register after a Resume wait for the next
 * one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Pooling;

namespace Halfling.Async
{
	public class AwaitResumer<TResult>
	{
		private readonly List<TaskCompletionSource<TResult>> _completionSources;

		public Task<TResult> UntilResumed()
		{
			var tcs = new TaskCompletionSource<TResult>();
			lock (_completionSources) { _completionSources.Add(tcs); }
			return tcs.Task;
		}

		public void Resume(TResult result)
		{
			// Sources are moved out under the lock and completed after it is released, so
			// continuations that run inside SetResult do not hold the lock and can register for
			// the next Resume.
			using (var tcsTemp = TempList<TaskCompletionSource<TResult>>.Alloc())
			{
				lock (_completionSources)
				{
					if (_completionSources.Count > 0)
					{
						tcsTemp.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				foreach (var tcs in tcsTemp) tcs.SetResult(result);
			}
		}

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<TResult>>();
		}
	}

	public class AwaitResumer
	{
		private readonly List<TaskCompletionSource<object>> _completionSources;

		public Task UntilResumed()
		{
			var tcs = new TaskCompletionSource<object>();
			lock (_completionSources) { _completionSources.Add(tcs); }
			return tcs.Task;
		}

		public void Resume()
		{
			using (var tcsTemp = TempList<TaskCompletionSource<object>>.Alloc())
			{
				lock (_completionSources)
				{
					if (_completionSources.Count > 0)
					{
						tcsTemp.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				foreach (var tcs in tcsTemp) tcs.SetResult(null);
			}
		}

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<object>>();
		}
	}
}
