/*
 * Holds a current value and hands out tasks that complete once that value reaches a target.
 * Waiters for the same target share one pooled TaskQueue, found through a dictionary and ordered
 * by target in a MinQueue. Setting Value drains every queue whose target is at or below the new
 * value, and CancelAll drains them all as canceled. The Value setter, UntilValue and CancelAll all
 * take the lock on the MinQueue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Collections;
using Halfling.Pooling;

namespace Halfling.Async
{
	public partial class UntilValueTaskQueue<TValue>
	{
		private MinQueue<TaskQueue> _tasks;
		private Dictionary<TValue, TaskQueue> _tasksByTargetValue;
		private TValue _value;
		private IComparer<TValue> _comparer;

		public TValue Value
		{
			get { return _value; }
			set
			{
				lock(_tasks)
				{
					_value = value;
					// The loop stops at the first queue whose target exceeds the new value.
					// Example: with targets 3, 5 and 8 pending and Value set to 5, the waiters on
					// 3 and 5 complete and 8 stays.
					while(_tasks.Count > 0 && _comparer.Compare(_tasks.Peek().TargetValue, _value) <= 0)
					{
						var task = _tasks.Dequeue();
						while(task.CompletionSources.Count > 0)
						{
							task.CompletionSources.Dequeue().SetResult(null);
						}

						// The dictionary entry goes before the queue is recycled, so a later
						// UntilValue for that target builds a new queue instead of finding a
						// pooled one.
						bool existed = _tasksByTargetValue.Remove(task.TargetValue);
						task.Dispose();
					}
				}
			}
		}

		public int Count
		{
			get { return _tasks.Count; }
		}

		public UntilValueTaskQueue()
		{
			_comparer = Comparer<TValue>.Default;
			_tasks = new MinQueue<TaskQueue>(new TaskQueueComparer(_comparer));
			_tasksByTargetValue = new Dictionary<TValue, TaskQueue>();
		}

		public UntilValueTaskQueue(IComparer<TValue> comparer, IEqualityComparer<TValue> equalityComparer)
		{
			if(comparer == null) { throw new ArgumentNullException(nameof(comparer)); }
			if(equalityComparer == null) { throw new ArgumentNullException(nameof(equalityComparer)); }

			_comparer = comparer;
			_tasks = new MinQueue<TaskQueue>(new TaskQueueComparer(comparer));
			_tasksByTargetValue = new Dictionary<TValue, TaskQueue>(equalityComparer);
		}

		public Task UntilValue(TValue value)
		{
			lock(_tasks)
			{
				// A target at or below the current value is already met. Example: with Value 5,
				// target 3 returns a completed task without queuing anything.
				if(_comparer.Compare(value, Value) <= 0)
				{
					return Task.CompletedTask;
				}

				if(!_tasksByTargetValue.TryGetValue(value, out TaskQueue taskQueue))
				{
					taskQueue = TaskQueue.Alloc(value);
					_tasks.Enqueue(taskQueue);
					_tasksByTargetValue.Add(value, taskQueue);
				}

				var tcs = new TaskCompletionSource<object>();
				taskQueue.CompletionSources.Enqueue(tcs);
				return tcs.Task;
			}
		}
		
		public Task UntilDelta(TValue deltaValue)
		{
			if(!GenericMath<TValue>.IsSupported) { throw new NotSupportedException($"{nameof(UntilDelta)}() is not supported because {nameof(GenericMath<TValue>)} does not support type {typeof(TValue)}."); }
			// The target is the current value plus the delta, so a value of 10 and a delta of 5
			// waits for 15.
			return UntilValue(GenericMath<TValue>.Add(_value, deltaValue));
		}

		public void CancelAll()
		{
			lock(_tasks)
			{
				while(_tasks.Count > 0)
				{
					var task = _tasks.Dequeue();
					while(task.CompletionSources.Count > 0)
					{
						task.CompletionSources.Dequeue().SetCanceled();
					}

					bool existed = _tasksByTargetValue.Remove(task.TargetValue);
					task.Dispose();
				}
			}
		}

		private partial class TaskQueue : IDisposable
		{
			private TaskQueue()
			{
				CompletionSources = new Queue<TaskCompletionSource<object>>();
			}

			public static TaskQueue Alloc(TValue targetValue)
			{
				var tq = ObjectPool<TaskQueue>.Alloc();
				tq.TargetValue = targetValue;

				return tq;
			}

			public void Dispose()
			{
				CompletionSources.Clear();
				ObjectPool<TaskQueue>.Recycle(this);
			}

			static TaskQueue()
			{
				ObjectPool<TaskQueue>.Allocator = () => new TaskQueue();
			}
		}

		private partial class TaskQueueComparer : IComparer<TaskQueue>
		{
			public TaskQueueComparer(IComparer<TValue> valueComparer)
			{
				_valueComparer = valueComparer;
			}

			public int Compare(TaskQueue x, TaskQueue y)
			{
				return _valueComparer.Compare(x.TargetValue, y.TargetValue);
			}
		}
	}
}
