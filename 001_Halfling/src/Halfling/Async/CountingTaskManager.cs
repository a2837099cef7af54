/*
 * Hands out tasks that complete once a shared running count has grown by a chosen amount since
 * each task was made, in float and int forms that work alike. CreateTask stores the absolute
 * target, the current count plus the amount, in a min-queue so the lowest target sits at the
 * front. Increment raises the count and completes every front task whose target is now reached,
 * all with the same result. One lock on the queue guards both the queue and the count.
 */
using System;
using System.Threading.Tasks;
using Halfling.Collections;

namespace Halfling.Async
{
	public partial class CountingFloatTaskManager<T>
	{
		partial class CountedTask
		{
			public CountedTask(float targetCount)
			{
				CompletionSource = new TaskCompletionSource<T>();
				TargetCount = targetCount;
			}

			public int CompareTo(CountingFloatTaskManager<T>.CountedTask other) => TargetCount.CompareTo(other.TargetCount);
		}

		readonly MinQueue<CountedTask> _tasks;

		public CountingFloatTaskManager()
		{
			_tasks = new MinQueue<CountedTask>();
		}

		public Task<T> CreateTask(float targetCount)
		{
			lock(_tasks)
			{
				// Example: with the count at 5, CreateTask(3) stores target 8. Increment(2) leaves
				// it pending at 7, and Increment(1) completes it at 8. A zero or negative amount
				// gives a target already reached, but the task still waits for the next Increment,
				// even one of 0.
				var obj = new CountedTask(_currentCount + targetCount);
				_tasks.Enqueue(obj);
				return obj.CompletionSource.Task;
			}
		}

		public void Increment(float amount, T result = default(T))
		{
			lock(_tasks)
			{
				_currentCount += amount;
				while(_tasks.Count > 0 && _tasks.Peek().TargetCount <= _currentCount)
				{
					var task = _tasks.Dequeue();
					task.CompletionSource.SetResult(result);
				}
			}
		}

		/// <summary>
		/// Pending tasks end canceled. The count is left as it is, so later targets still build on
		/// it.
		/// </summary>
		public void CancelAll()
		{
			lock (_tasks)
			{
				while(_tasks.Count > 0)
				{
					_tasks.Dequeue().CompletionSource.SetCanceled();
				}
			}
		}
	}

	public partial class CountingIntTaskManager<T>
	{
		partial class CountedTask
		{
			public CountedTask(int targetCount)
			{
				CompletionSource = new TaskCompletionSource<T>();
				TargetCount = targetCount;
			}

			public int CompareTo(CountingIntTaskManager<T>.CountedTask other) => TargetCount.CompareTo(other.TargetCount);
		}

		readonly MinQueue<CountedTask> _tasks;

		public CountingIntTaskManager()
		{
			_tasks = new MinQueue<CountedTask>();
		}

		public Task<T> CreateTask(int targetCount = 1)
		{
			lock(_tasks)
			{
				var obj = new CountedTask(_currentCount + targetCount);
				_tasks.Enqueue(obj);
				return obj.CompletionSource.Task;
			}
		}

		public void Increment(int amount = 1, T result = default(T))
		{
			lock(_tasks)
			{
				_currentCount += amount;
				while(_tasks.Count > 0 && _tasks.Peek().TargetCount <= _currentCount)
				{
					var task = _tasks.Dequeue();
					task.CompletionSource.SetResult(result);
				}
			}
		}

		public void CancelAll()
		{
			lock (_tasks)
			{
				while(_tasks.Count > 0)
				{
					_tasks.Dequeue().CompletionSource.SetCanceled();
				}
			}
		}
	}
}
