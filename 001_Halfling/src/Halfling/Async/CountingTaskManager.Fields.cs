/*
 * Holds the state of the float and int counting task managers. Each keeps a current count, and
 * each CountedTask pairs a TaskCompletionSource with the target count it waits for. CountedTask
 * implements IComparable, so entries can be ordered.
 */
using System;
using System.Threading.Tasks;

namespace Halfling.Async
{
	// Fields of the counting task managers in CountingTaskManager.cs.

	public partial class CountingFloatTaskManager<T>
	{
		#region Fields

		float _currentCount;

		#endregion

		partial class CountedTask : IComparable<CountedTask>
		{
			public readonly TaskCompletionSource<T> CompletionSource;
			public readonly float TargetCount;
		}
	}

	public partial class CountingIntTaskManager<T>
	{
		#region Fields

		int _currentCount;

		#endregion

		partial class CountedTask : IComparable<CountedTask>
		{
			public readonly TaskCompletionSource<T> CompletionSource;
			public readonly int TargetCount;
		}
	}
}
