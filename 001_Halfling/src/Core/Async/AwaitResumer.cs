/*
 * Lets any number of callers await one signal: UntilResumed adds a fresh completion source to a
 * locked list and returns its task, and Resume completes every source registered so far with the
 * same result. The generic form carries a value and the plain form completes with null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Pooling;

namespace Halfling.Async
{
    public partial class AwaitResumer<TResult>
    {
        public Task<TResult> UntilResumed()
        {
            var tcs = new TaskCompletionSource<TResult>();
            lock(_completionSources)
            {
                _completionSources.Add(tcs);
            }
            return tcs.Task;
        }

		public void Resume(TResult result)
		{
			// The list is copied and cleared under the lock but completed outside it.
			// Continuations that run during SetResult and call UntilResumed again therefore wait
			// for the next Resume rather than this one.
			using(var compSources = TempList<TaskCompletionSource<TResult>>.Alloc())
			{
				lock(_completionSources)
				{
					if(_completionSources.Count > 0)
					{
						compSources.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				foreach(var tcs in compSources)
				{
					tcs.SetResult(result);
				}
			}
		}

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<TResult>>();
		}
    }

	public partial class AwaitResumer
	{
		public Task UntilResumed()
		{
			var tcs = new TaskCompletionSource<object>();
			lock(_completionSources)
			{
				_completionSources.Add(tcs);
			}
			return tcs.Task;
		}

		public void Resume()
		{
			using(var compSources = TempList<TaskCompletionSource<object>>.Alloc())
			{
				lock(_completionSources)
				{
					if(_completionSources.Count > 0)
					{
						compSources.AddRange(_completionSources);
						_completionSources.Clear();
					}
				}

				foreach(var tcs in compSources)
				{
					tcs.SetResult(null);
				}
			}
		}

		public AwaitResumer()
		{
			_completionSources = new List<TaskCompletionSource<object>>();
		}
	}
}
