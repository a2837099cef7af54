/*
 * Posted work waits in a ConcurrentQueue of PostInfo entries, so several threads can enqueue at
 * once, and each entry pairs a callback with its state.
 */
using System.Collections.Concurrent;

namespace Halfling.Application
{
	public partial class QueueingSyncContext
	{
		private readonly ConcurrentQueue<PostInfo> _queue;

		private partial struct PostInfo
		{
			/// <summary>A SendOrPostCallback or an Action.</summary>
			private readonly object _callback;
			private readonly object _state;
		}
	}
}
