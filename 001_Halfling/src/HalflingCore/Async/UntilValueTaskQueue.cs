/*
 * Tracks a current value and hands out tasks that finish once the value reaches a target. Waiters
 * are grouped per target in pooled TaskQueue objects, kept both in a min-queue ordered by target
 * and in a dictionary keyed by target, so repeated targets share one group. Setting Value
 * completes every group whose target is at or below the new value, and CancelAll cancels every
 * group. All changes to the groups run under a lock on the min-queue.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace Halfling.Async
{
	public class UntilValueTaskQueue<TValue>
	{
		private class TaskQueue : System.IDisposable
		{
			public readonly System.Collections.Generic.Queue<TaskCompletionSource<object>> CompletionSources;

			public TValue TargetValue;

			private TaskQueue()
			{
				CompletionSources = new System.Collections.Generic.Queue<TaskCompletionSource<object>>();
			}

			/// <summary>
			/// Pooled objects arrive empty because Dispose clears the queue before recycling; the
			/// assert checks that.
			/// </summary>
			public static TaskQueue Alloc(TValue targetValue)
			{
				var tq = Pooling.ObjectPool<TaskQueue>.Alloc();
				Debug.Assert(tq.CompletionSources.Count == 0);
				tq.TargetValue = targetValue;
				return tq;
			}

			public void Dispose()
			{
				CompletionSources.Clear();
				Pooling.ObjectPool<TaskQueue>.Recycle(this);
			}

			static TaskQueue()
			{
				Pooling.ObjectPool<TaskQueue>.Allocator = new Pooling.Allocator<TaskQueue>(() => new TaskQueue());
			}
		}

		private class TaskQueueComparer : System.Collections.Generic.IComparer<TaskQueue>
		{
			private readonly System.Collections.Generic.IComparer<TValue> _valueComparer;

			public TaskQueueComparer(System.Collections.Generic.IComparer<TValue> valueComparer)
			{
				_valueComparer = valueComparer;
			}

			public int Compare(TaskQueue x, TaskQueue y)
			{
				return _valueComparer.Compare(x.TargetValue, y.TargetValue);
			}
		}

		private TValue _value;
		private readonly System.Collections.Generic.IComparer<TValue> _comparer;
		/// <summary>
		/// Ordered by TargetValue through TaskQueueComparer, so Peek gives the smallest pending
		/// target.
		/// </summary>
		private readonly Collections.MinQueue<TaskQueue> _tasks;
		private readonly System.Collections.Generic.Dictionary<TValue, TaskQueue> _tasksByTargetValue;

		public TValue Value
		{
			get { return _value; }
			set
			{
				lock (_tasks)
				{
					_value = value;

					// Stops at the first target still above the value. Example: value 3 with
					// groups for 5 and 7; setting 6 completes the group for 5 and leaves 7
					// waiting.
					while (_tasks.Count > 0 && !(_comparer.Compare(_tasks.Peek().TargetValue, _value) > 0))
					{
						var q = _tasks.Dequeue();

						while (q.CompletionSources.Count > 0)
							q.CompletionSources.Dequeue().SetResult(null);

						// The dictionary entry is removed with the group so a later UntilValue for
						// the same target starts a new group instead of finding a recycled one.
						bool removed = _tasksByTargetValue.Remove(q.TargetValue);
						Debug.Assert(removed);

						q.Dispose();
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
			_comparer = System.Collections.Generic.Comparer<TValue>.Default;
			_tasks = new Collections.MinQueue<TaskQueue>(new TaskQueueComparer(_comparer));
			_tasksByTargetValue = new System.Collections.Generic.Dictionary<TValue, TaskQueue>();
		}

		public UntilValueTaskQueue(System.Collections.Generic.IComparer<TValue> comparer, System.Collections.Generic.IEqualityComparer<TValue> equalityComparer)
		{
			if (comparer == null) throw new System.ArgumentNullException(nameof(comparer));
			if (equalityComparer == null) throw new System.ArgumentNullException(nameof(equalityComparer));

			_comparer = comparer;
			_tasks = new Collections.MinQueue<TaskQueue>(new TaskQueueComparer(comparer));
			_tasksByTargetValue = new System.Collections.Generic.Dictionary<TValue, TaskQueue>(equalityComparer);
		}

		public Task UntilValue(TValue value)
		{
			lock (_tasks)
			{
				// Targets not above the current value are already met and get a completed task
				// without queuing anything.
				if (_comparer.Compare(value, Value) > 0)
				{
					TaskQueue tq;

					if (!_tasksByTargetValue.TryGetValue(value, out tq))
					{
						tq = TaskQueue.Alloc(value);
						_tasks.Enqueue(tq);
						_tasksByTargetValue.Add(value, tq);
					}

					var tcs = new TaskCompletionSource<object>();
					tq.CompletionSources.Enqueue(tcs);

					return tcs.Task;
				}
				else
				{
					return Task.CompletedTask;
				}
			}
		}

		public Task UntilDelta(TValue deltaValue)
		{
			if (!GenericMath<TValue>.IsSupported) throw new System.NotSupportedException($"{nameof(UntilDelta)}() is not supported because GenericMath does not support type {typeof(TValue)}.");
			// The target is the current value plus the delta; e.g. value 10 and delta 5 wait for
			// 15.
			return UntilValue(GenericMath<TValue>.Add(_value, deltaValue));
		}

		public void CancelAll()
		{
			lock (_tasks)
			{
				while (_tasks.Count > 0)
				{
					var q = _tasks.Dequeue();

					while (q.CompletionSources.Count > 0)
						q.CompletionSources.Dequeue().SetCanceled();

					bool removed = _tasksByTargetValue.Remove(q.TargetValue);
					Debug.Assert(removed);

					q.Dispose();
				}
			}
		}
	}
}
