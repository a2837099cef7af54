/*
 * Holds a float value and a MinQueue of pending MyTask entries. Each entry pairs a
 * TaskCompletionSource with the float target it waits for.
 */
using System.Threading.Tasks;
using Halfling.Collections;

namespace Halfling.Async
{
	// The fields of UntilFloatTaskQueue and its MyTask (UntilFloatTask.cs).

	public partial class UntilFloatTaskQueue
	{
		#region Fields

		private float _value;
		private readonly MinQueue<MyTask> _tasks;

		#endregion

		private partial class MyTask
		{
			#region Fields

			public readonly TaskCompletionSource<object> CompletionSource;
			public readonly float TargetValue;

			#endregion
		}
	}
}
