using System;

namespace Halfling.Performance
{
	/// <summary>
	/// Completes a task whose result type is not known to the caller.
	/// </summary>
	public interface ITaskCompletionSource
	{
		void SetResult(object result);

		void SetCanceled();

		void SetException(Exception e);
	}
}
