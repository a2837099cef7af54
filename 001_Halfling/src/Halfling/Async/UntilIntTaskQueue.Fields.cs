/*
 * Holds an int value and a MinQueue of pending MyTask entries. Each entry pairs a
 * TaskCompletionSource with the int target it waits for.
 */
using System.Threading.Tasks;
using Halfling.Collections;

namespace Halfling.Async
{
	// The fields of UntilIntTaskQueue and its MyTask (UntilIntTask.cs).

	public partial class UntilIntTaskQueue
	{
		#region Fields

		private int _value;
		private readonly MinQueue<MyTask> _tasks;

		#endregion

		private partial class MyTask
		{
			#region Fields

			public readonly TaskCompletionSource<object> CompletionSource;
			public readonly int TargetValue;

			#endregion
		}
	}
}
