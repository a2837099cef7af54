/*
 * Holds a double value and a MinQueue of pending MyTask entries. Each entry pairs a
 * TaskCompletionSource with the double target it waits for.
 */
using System.Threading.Tasks;
using Halfling.Collections;

namespace Halfling.Async
{
	// The fields of UntilDoubleTaskQueue and its MyTask (UntilDoubleTask.cs).

	public partial class UntilDoubleTaskQueue
	{
		#region Fields

		private double _value;
		private readonly MinQueue<MyTask> _tasks;

		#endregion

		private partial class MyTask
		{
			#region Fields

			public readonly TaskCompletionSource<object> CompletionSource;
			public readonly double TargetValue;

			#endregion
		}
	}
}
