using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace Halfling.Network
{
	/// <summary>
	/// An abstract IChannel implementation that broadcasts results across the local network.
	/// </summary>
	public abstract class Broadcaster : IChannel
	{
		#region Events
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		public event EventHandler<EventArgs> MessageEnqueued;
		public event EventHandler<EventArgs> MessageDequeued;
		event EventHandler<EventArgs> IChannel.Closed { add { _closedEvent += value; } remove { _closedEvent -= value; } }
		private EventHandler<EventArgs> _closedEvent;
		#endregion
		#region Properties
		public abstract int QueuedMessageCount { get; }
		/// <summary>
		/// Gets the local messenger context for this channel.
		/// </summary>
		public NetworkMessenger LocalMessenger { get; private set; }
		/// <summary>
		/// Gets or sets the UDP port to send messages to.
		/// </summary>
		public abstract int TargetPort { get; set; }
		/// <summary>
		/// Gets or sets if this channel will receive messages.
		/// </summary>
		public abstract bool EnableReceiving { get; set; }
		bool IChannel.IsOpen { get { return GetIsOpen(); } }
		/// <summary>
		/// Gets or sets whether to throw an exception when a reliable transmission is requested. The default value is true.
		/// </summary>
		public bool ThrowIfReliable { get; set; }
		IEnumerable<Connection> IChannel.Connections
		{
			get
			{
				yield break;
			}
		}
		#endregion
		#region Constructors
		protected Broadcaster(NetworkMessenger localMessenger)
		{
			LocalMessenger = localMessenger;
			ThrowIfReliable = true;
		}
		#endregion
		#region Methods
		#region Public
		void IDisposable.Dispose()
		{
			throw new NotSupportedException("Closing Broadcasters is not supported.");
		}

		void IChannel.Close()
		{
			throw new NotSupportedException("Closing Broadcasters is not supported.");
		}

		void IChannel.SendMessage(MessageData data, TransmitMode mode, Predicate<ConnectionID> connectionFilter)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (ThrowIfReliable && mode != TransmitMode.None)
				throw new NotSupportedException("Broadcast messages can only be sent unreliably.");

			// Since there's no addressing in a broadcast, skip messages that don't pass the filter.
			if (connectionFilter != null)
				return;

			BroadcastMessage(data);
		}

		/// <summary>
		/// Sends a message to all local network peers.
		/// </summary>
		/// <param name="data">The data to send.</param>
		public abstract void BroadcastMessage(MessageData data);

		/// <summary>
		/// Sends a message directly to the specified endpoint.
		/// </summary>
		/// <param name="target">The target endpoint machine to message to.</param>
		/// <param name="data">The data to send.</param>
		public abstract void SendDirectMessage(IPEndPoint target, MessageData data);

		void IChannel.SendMessageTo(MessageData data, TransmitMode mode, Connection connection)
		{
		}

		/// <summary>
		/// Dequeues the next message from the front of the channel.
		/// </summary>
		/// <returns>A message copy whose data buffer has been set to the correct length according to its data.</returns>
		public abstract Message DequeueMessage();

		int IChannel.GetIdealMessageLength(TransmitMode mode)
		{
			if (ThrowIfReliable && mode != TransmitMode.None)
				throw new NotSupportedException("Broadcast messages can only be sent unreliably.");

			return GetIdealMessageLength();
		}

		/// <summary>
		/// Gets the ideal message length for the maximum transmission unit of the underlying connections. Sending messages above this
		/// length may result in a performance penalty, and sending messages way above this length may result in a failure to deliver.
		/// </summary>
		/// <returns>The ideal message length.</returns>
		public abstract int GetIdealMessageLength();
		#endregion
		#region Protected
		protected void InvokeMessageReceived(Message message, out bool enqueue)
		{
			if (MessageReceived != null)
			{
				MessageReceivedEventArgs e = new MessageReceivedEventArgs(message, false);
				MessageReceived(this, e);
				enqueue = e.Enqueue;
			}
			else
				enqueue = true;
		}

		protected void InvokeMessageEnqueued()
		{
			if (MessageEnqueued != null)
				MessageEnqueued(this, EventArgs.Empty);
		}

		protected void InvokeMessageDequeued()
		{
			if (MessageDequeued != null)
				MessageDequeued(this, EventArgs.Empty);
		}

		protected void InvokeClosed()
		{
			if (_closedEvent != null)
				_closedEvent(this, EventArgs.Empty);
		}

		protected abstract bool GetIsOpen();
		#endregion
		#endregion
	}
}
