/*
 * Each TaskQueue keeps, in first-in first-out order, the completion sources that wait for one
 * target value. TaskQueueComparer holds an IComparer of the value type for comparing those values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Halfling.Async
{
	// Fields of the nested classes of UntilValueTaskQueue (UntilValueTaskQueue.cs).

	public partial class UntilValueTaskQueue<TValue>
	{
		private partial class TaskQueue
		{
			#region Fields

			public readonly Queue<TaskCompletionSource<object>> CompletionSources;
			public TValue TargetValue;

			#endregion
		}

		private partial class TaskQueueComparer
		{
			#region Fields

			private readonly IComparer<TValue> _valueComparer;

			#endregion
		}
	}
}
