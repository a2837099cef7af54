/*
 * Lets any number of callers await a single event. UntilResumed registers a pending task, and each
 * Resume completes every task pending at that moment. Tasks requested after a Resume wait for the
 * next one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Pooling;

namespace Halfling.Async
{
	public class AwaitResumer<TResult>
	{
		private List<TaskCompletionSource<TResult>> _completionSources;

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<TResult>>();
		}

		public Task<TResult> UntilResumed()
		{
			TaskCompletionSource<TResult> completionSrc = new TaskCompletionSource<TResult>();
			// The lock is needed because registration and Resume may run on different threads.
			lock (_completionSources)
			{
				_completionSources.Add(completionSrc);
			}
			return completionSrc.Task;
		}

		public void Resume(TResult result)
		{
			using (TempList<TaskCompletionSource<TResult>> completionSrcs = TempList<TaskCompletionSource<TResult>>.Alloc())
			{
				lock (_completionSources)
				{
					// The pending tasks are moved out and the list is cleared under the lock, so
					// each task is completed by only one Resume.
					if (_completionSources.Count > 0)
					{
						completionSrcs.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}
				// The tasks are completed after the lock is released, so continuations that run
				// inline can call UntilResumed without contending for it.
				foreach (var src in completionSrcs)
				{
					src.SetResult(result);
				}
			}
		}
	}

	/// <summary>
	/// Same as the generic form, for awaiters that need no result. The tasks complete with null.
	/// </summary>
	public class AwaitResumer
	{
		private List<TaskCompletionSource<object>> _completionSources;

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<object>>();
		}

		public Task UntilResumed()
		{
			TaskCompletionSource<object> completionSrc = new TaskCompletionSource<object>();
			lock (_completionSources)
			{
				_completionSources.Add(completionSrc);
			}
			return completionSrc.Task;
		}

		public void Resume()
		{
			using (TempList<TaskCompletionSource<object>> completionSrcs = TempList<TaskCompletionSource<object>>.Alloc())
			{
				lock (_completionSources)
				{
					if (_completionSources.Count > 0)
					{
						completionSrcs.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}
				foreach (var src in completionSrcs)
				{
					src.SetResult(null);
				}
			}
		}
	}
}
