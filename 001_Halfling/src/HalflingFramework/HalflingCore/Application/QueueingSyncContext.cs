using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Halfling.Application;

/// <summary>
/// A queueing sync context that allows posting objects to the thread and retrieving those
/// posts later when the application is ready for it.
/// </summary>
public partial class QueueingSyncContext : SynchronizationContext
{
	/// <summary>
	/// Initializes the <see cref="QueueingSyncContext"/>.
	/// </summary>
	public QueueingSyncContext()
	{
		_queue = new ConcurrentQueue<PostInfo>();
	}

	/// <inheritdoc/>
	public override void Post(SendOrPostCallback d, object state)
	{
		_queue.Enqueue(new PostInfo(d, state));
	}

	/// <summary>
	/// Queues the specified action.
	/// </summary>
	/// <param name="action">The action to queue.</param>
	public void Post(Action action)
	{
		_queue.Enqueue(new PostInfo(action));
	}
	
	/// <summary>
	/// Processes the queue by calling each entry until there are no entries left.
	/// </summary>
	/// <remarks>
	/// If a posted entry posts a new continuation entry, that new continuation
	/// entry will also be executed before this method exits.
	/// </remarks>
	public void HandleQueue()
	{
		while (_queue.TryDequeue(out var postInfo))
		{
			postInfo.Call();
		}
	}

	private readonly partial struct PostInfo
	{

		public PostInfo(SendOrPostCallback callback, object state)
		{
			_callback = callback;
			_state = state;
		}

		public PostInfo(Action callback)
		{
			_callback = callback;
			_state = null;
		}

		public void Call()
		{
			if (_callback is SendOrPostCallback sendOrPostCallback)
				sendOrPostCallback(_state);
			else
				((Action)_callback)();
		}
	}
}
