#region Using Statements

using System;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of Connection: identity and the members that each kind of connection supplies.
	/// </summary>
	public abstract partial class Connection : IChannel
	{
		#region Variables
		/// <summary>
		/// Handlers of IChannel.Closed.
		/// </summary>
		protected EventHandler<EventArgs> p_closed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the ID of the Messenger at the other end of this connection.
		/// </summary>
		public MessengerID TargetID { get; private set; }

		/// <summary>
		/// Gets the Messenger that owns this connection.
		/// </summary>
		public Messenger LocalMessenger { get; private set; }

		/// <summary>
		/// Gets the number of received messages waiting to be dequeued.
		/// </summary>
		public abstract int QueuedMessageCount { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Closes this connection.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Sends a message to the other end of this connection.
		/// </summary>
		public abstract void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0);

		/// <summary>
		/// Removes the oldest received message from the queue and returns it.
		/// </summary>
		public abstract Message DequeueMessage();

		/// <summary>
		/// Gets the number of bytes a message should not exceed to be sent in one piece.
		/// </summary>
		public abstract int GetIdealMessageLength(TransmitMode mode);
		#endregion
	}
}
