/*
 * Lets any number of callers await one shared signal. Each UntilResumed call registers a new
 * completion source under a lock and returns its task, and Resume completes every task registered
 * so far. The non-generic class does the same with a null result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Pooling;

namespace Halfling.Async
{
	public partial class AwaitResumer<TResult>
	{
		public AwaitResumer() => _completionSources = new List<TaskCompletionSource<TResult>>();

		public Task<TResult> UntilResumed()
		{
			var tcs = new TaskCompletionSource<TResult>();
			lock(_completionSources)
				_completionSources.Add(tcs);
			return tcs.Task;
		}

		public void Resume(TResult result)
		{
			using(TempList<TaskCompletionSource<TResult>> tcsList = TempList<TaskCompletionSource<TResult>>.Alloc())
			{
				lock(_completionSources)
				{
					if(_completionSources.Count > 0)
					{
						tcsList.AddRange(_completionSources);
						// Clearing the list inside the lock means each task completes at most
						// once. A Resume with no waiters does nothing and is not remembered, so
						// later callers wait for the next Resume. SetResult runs outside the lock,
						// so a continuation that calls UntilResumed again cannot deadlock.
						_completionSources.Clear();
					}
				}

				foreach(TaskCompletionSource<TResult> tcs in tcsList)
					tcs.SetResult(result);
			}
		}
	}

	public partial class AwaitResumer
	{
		public AwaitResumer() => _completionSources = new List<TaskCompletionSource<object>>();

		public Task UntilResumed()
		{
			var tcs = new TaskCompletionSource<object>();
			lock(_completionSources)
				_completionSources.Add(tcs);
			return tcs.Task;
		}

		public void Resume()
		{
			using(TempList<TaskCompletionSource<object>> tcsList = TempList<TaskCompletionSource<object>>.Alloc())
			{
				lock(_completionSources)
				{
					if(_completionSources.Count > 0)
					{
						tcsList.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				foreach(TaskCompletionSource<object> tcs in tcsList)
					tcs.SetResult(null);
			}
		}
	}
}
