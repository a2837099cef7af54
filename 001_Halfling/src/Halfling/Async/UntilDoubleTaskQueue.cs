/*
 * Lets callers await a double value reaching a target. UntilValue parks one task per target in a
 * min-ordered queue, the Value setter completes every task now at or below the value, and
 * CancelAll cancels the rest, all under the lock on _tasks.
 */
using System;
using System.Threading.Tasks;
using Halfling.Collections;

namespace Halfling.Async
{
	public partial class UntilDoubleTaskQueue
	{
		public double Value
		{
			get => _value;
			set
			{
				lock(_tasks)
				{
					_value = value;

					// Stops at the first target above the value; e.g. waiting on 7 and 9, setting
					// 8 completes 7 and stops at 9.
					while(_tasks.Count > 0 && _tasks.Peek().TargetValue <= _value)
					{
						MyTask task = _tasks.Dequeue();
						task.CompletionSource.SetResult(null);
					}
				}
			}
		}

		public int Count => _tasks.Count;

		public UntilDoubleTaskQueue() => _tasks = new MinQueue<MyTask>();

		public Task UntilValue(double value)
		{
			lock(_tasks)
			{
				if(value <= Value)
					return Task.CompletedTask;

				var task = new MyTask(value);
				_tasks.Enqueue(task);
				return task.CompletionSource.Task;
			}
		}

		public Task UntilDelta(double deltaValue) => UntilValue(_value + deltaValue);

		public void CancelAll()
		{
			lock(_tasks)
			{
				while(_tasks.Count > 0)
					_tasks.Dequeue().CompletionSource.SetCanceled();
			}
		}

		private partial class MyTask : IComparable<MyTask>
		{
			public MyTask(double targetValue)
			{
				CompletionSource = new TaskCompletionSource<object>();
				TargetValue = targetValue;
			}

			public int CompareTo(MyTask other) => TargetValue.CompareTo(other.TargetValue);
		}
	}
}
