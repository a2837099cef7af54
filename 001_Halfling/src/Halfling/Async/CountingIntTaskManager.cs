/*
 * Lets callers await a number of future Increment calls. Each task stores an absolute target, the
 * current count plus the requested count, in a queue ordered by target. Increment raises the count
 * and completes every task whose target has been reached, giving each the same result.
 */
using System.Threading.Tasks;
using Halfling.Collections;

namespace Halfling.Async
{
	public class CountingIntTaskManager<T>
	{
		private readonly MinQueue<CountedTask> _tasks = new MinQueue<CountedTask>();
		private int _currentCount;

		public Task<T> CreateTask(int targetCount = 1)
		{
			// With a count of 5, CreateTask(2) gets target 7 and completes on the second following
			// Increment. A target of zero or less still waits for the next Increment.
			var task = new CountedTask(_currentCount + targetCount);
			_tasks.Enqueue(task);
			return task.CompletionSource.Task;
		}

		public void Increment(int amount = 1, T result = default(T))
		{
			_currentCount += amount;
			while (_tasks.Count > 0 && _tasks.Peek().TargetCount <= _currentCount)
			{
				var task = _tasks.Dequeue();
				task.CompletionSource.SetResult(result);
			}
		}

		private class CountedTask : System.IComparable<CountedTask>
		{
			public readonly int TargetCount;
			public readonly TaskCompletionSource<T> CompletionSource = new TaskCompletionSource<T>();

			public CountedTask(int targetCount)
			{
				TargetCount = targetCount;
			}

			public int CompareTo(CountedTask other)
			{
				return TargetCount.CompareTo(other.TargetCount);
			}
		}
	}
}
