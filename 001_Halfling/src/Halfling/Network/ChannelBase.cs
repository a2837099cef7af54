/*
 * Base for message channels: it declares receive, enqueue, dequeue and close events and gives
 * subclasses methods to raise them, and disposing the channel calls Close.
 */
using System;

namespace Halfling.Network
{
	public abstract partial class ChannelBase : IDisposable
	{
		#region Events

		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		public event EventHandler<EventArgs> MessageEnqueued;
		public event EventHandler<EventArgs> MessageDequeued;
		public event EventHandler<EventArgs> Closed;

		#endregion

		void IDisposable.Dispose()
		{
			Close();
		}

		protected void InvokeMessageReceived(Message message, out bool enqueue)
		{
			// With no subscriber the message is always kept; otherwise the result is whatever
			// Enqueue holds after every handler has run.
			if (MessageReceived != null)
			{
				MessageReceivedEventArgs args = new MessageReceivedEventArgs(message, false);
				MessageReceived(this, args);
				enqueue = args.Enqueue;
			}
			else
			{
				enqueue = true;
			}
		}

		protected void InvokeMessageEnqueued()
		{
			MessageEnqueued?.Invoke(this, EventArgs.Empty);
		}

		protected void InvokeMessageDequeued()
		{
			MessageDequeued?.Invoke(this, EventArgs.Empty);
		}

		protected void InvokeClosed()
		{
			Closed?.Invoke(this, EventArgs.Empty);
		}
	}
}
