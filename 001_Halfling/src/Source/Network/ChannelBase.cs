using System;
using System.Collections.Generic;

namespace Halfling.Network
{
	public abstract class ChannelBase : IChannel, IDisposable
	{
		#region Properties

		/// <summary>
		/// The number of messages waiting in the queue.
		/// </summary>
		public abstract int QueuedMessageCount { get; }

		/// <summary>
		/// Whether or not the channel is open.
		/// </summary>
		public abstract bool IsOpen { get; }

		/// <summary>
		/// The connections the channel sends to.
		/// </summary>
		public abstract IEnumerable<Connection> Connections { get; }

		#endregion

		#region Methods

		public abstract void Close();

		public abstract void SendMessage(MessageData data, TransmitMode mode, Predicate<ConnectionID> connectionFilter = null);

		public abstract void SendMessageTo(MessageData data, TransmitMode mode, Connection connection);

		public abstract Message DequeueMessage();

		public abstract int GetIdealMessageLength(TransmitMode mode);

		void IDisposable.Dispose()
		{
			Close();
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised when a non-ACK message is received.
		/// </summary>
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// Raised when a message is enqueued or dequeued.
		/// </summary>
		public event EventHandler<EventArgs> MessageEnqueued;
		public event EventHandler<EventArgs> MessageDequeued;

		/// <summary>
		/// Raised then the <see cref="Channel" /> is closed.
		/// </summary>
		public event EventHandler<EventArgs> Closed;
		#endregion

		#region Event Invokers

		protected void InvokeMessageReceived(Message message, out bool enqueue)
		{
			if (MessageReceived != null)
			{
				MessageReceivedEventArgs args = new MessageReceivedEventArgs(message, false);
				MessageReceived.Invoke(this, args);
				enqueue = args.Enqueue;
			}
			else
			{ enqueue = true; }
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

		#endregion
	}
}
