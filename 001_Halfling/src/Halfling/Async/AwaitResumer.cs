/*
 * Lets any number of callers await one shared signal: each UntilResumed call registers a new
 * completion source and returns its task, and Resume completes every task registered so far, with
 * a value in the generic form and with none in the other. Waiters sit in one locked list. A Resume
 * with no waiters does nothing and is not remembered, so a later UntilResumed waits for the next
 * Resume.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Pooling;

namespace Halfling.Async
{
	public class AwaitResumer<TResult>
	{
		readonly List<TaskCompletionSource<TResult>> _completionSources;

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<TResult>>();
		}

		public Task<TResult> UntilResumed()
		{
			var source = new TaskCompletionSource<TResult>();
			lock(_completionSources)
				_completionSources.Add(source);
			return source.Task;
		}

		public void Resume(TResult result)
		{
			using(var completions = TempList<TaskCompletionSource<TResult>>.Alloc())
			{
				lock(_completionSources)
				{
					// The pending sources are moved out and the list is emptied under the lock, so
					// each source is completed by exactly one Resume.
					if(_completionSources.Count > 0)
					{
						completions.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				// Results are set after the lock is released, so continuations that run inline
				// inside SetResult do not run under it. A continuation that calls UntilResumed
				// again joins the list for the next Resume.
				foreach(var src in completions)
					src.SetResult(result);
			}
		}
	}

	public class AwaitResumer
	{
		readonly List<TaskCompletionSource<object>> _completionSources;

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<object>>();
		}

		public Task UntilResumed()
		{
			var source = new TaskCompletionSource<object>();
			lock(_completionSources)
				_completionSources.Add(source);
			return source.Task;
		}

		public void Resume()
		{
			using(var completions = TempList<TaskCompletionSource<object>>.Alloc())
			{
				lock(_completionSources)
				{
					if(_completionSources.Count > 0)
					{
						completions.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				foreach(var src in completions)
					src.SetResult(null);
			}
		}
	}

}
