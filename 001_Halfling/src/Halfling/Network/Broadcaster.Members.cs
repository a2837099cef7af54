#region Using Statements

using System;
using System.Collections.Generic;
using System.Net;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of Broadcaster: state shared with the NetworkMessenger's broadcaster and the members it supplies.
	/// </summary>
	public abstract partial class Broadcaster
	{
		#region Variables
		EventHandler<EventArgs> _closedEvent;

		/// <summary>
		/// Received broadcast messages that wait to be dequeued.
		/// </summary>
		protected Queue<Message> _receivedMessages;

		/// <summary>
		/// Whether broadcast messages are received.
		/// </summary>
		protected bool p_enableReceiving;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the NetworkMessenger on whose behalf messages are broadcast.
		/// </summary>
		public NetworkMessenger LocalMessenger { get; private set; }

		/// <summary>
		/// Gets or sets whether sending with a TransmitMode other than UnreliableUnordered throws.
		/// </summary>
		public bool ThrowIfReliable { get; set; }

		/// <summary>
		/// Gets the port that broadcast messages are sent to and received on (0: the messenger's port).
		/// </summary>
		public int BroadcastPort { get; protected set; }

		/// <summary>
		/// Gets the number of received messages waiting to be dequeued.
		/// </summary>
		public abstract int QueuedMessageCount { get; }

		/// <summary>
		/// Gets or sets whether broadcast messages are received.
		/// </summary>
		public abstract bool EnableReceiving { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Sends a message to every host on the local network.
		/// </summary>
		public abstract void BroadcastMessage(MessageData data);

		/// <summary>
		/// Sends a connectionless message to one host.
		/// </summary>
		public abstract void SendDirectMessage(IPEndPoint target, MessageData data);

		/// <summary>
		/// Removes the oldest received message from the queue and returns it.
		/// </summary>
		public abstract Message DequeueMessage();

		/// <summary>
		/// Gets the number of bytes a broadcast message should not exceed.
		/// </summary>
		public abstract int GetIdealMessageLength();

		/// <summary>
		/// Gets whether the owning messenger can still send and receive.
		/// </summary>
		protected abstract bool GetIsOpen();
		#endregion
	}
}
