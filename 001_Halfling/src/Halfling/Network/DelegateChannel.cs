using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>Represents a simple channel, which sends messages using a pair of delegates. Also supports channel closing.</summary>
	public partial class DelegateChannel : ChannelBase
	{
		/// <summary>Returns how many messages are still waiting to be received in this channel.</summary>
		public override int QueuedMessageCount { get => _receivedMessages.Count; }

		/// <summary>Indicates whether messages can still be received on this channel, or if it has been closed.</summary>
		public override bool IsOpen { get => !_closed; }

		/// <summary>
		/// Returns a list of all active connections participating in this channel.
		/// This channel is not aware of the number of connections, so will always throw an exception.
		/// </summary>
		public override IEnumerable<Connection> Connections { get => throw new System.NotSupportedException("A DelegateChannel is not aware of what connections can be sent to."); }

		/// <summary>Instantiates a DelegateChannel, which uses a pair of delegates to send messages.</summary>
		/// <param name="sendMessageCallback">The delegate called when a message needs to be sent by this channel.</param>
		/// <param name="sendMessageToCallback">The delegate called when a message should be sent to a specific connection in this channel.</param>
		/// <param name="idealMessageLength">The value used for <see cref="GetIdealMessageLength(TransmitMode)"/>. Defaults to 256.</param>
		public DelegateChannel(SendMessageCallback sendMessageCallback, SendMessageToCallback sendMessageToCallback, int idealMessageLength = 256)
		{
			_receivedMessages = new Queue<Message>();

			_sendMessageCallback = sendMessageCallback;
			_sendMessageToCallback = sendMessageToCallback;
			_idealMessageLength = idealMessageLength;
		}

		/// <summary>Closes the channel, preventing any new messages from being received.</summary>
		public override void Close()
		{
			if (!_closed)
			{
				_closed = true;
				InvokeClosed();
			}
		}

		/// <summary>Sends a new message to the channel.</summary>
		/// <param name="mode">Which transmission mode to use when sending the message.</param>
		/// <param name="data">An object containing the data to be sent as a message byte array.</param>
		/// <param name="streamIndex">The stream index to send the message on.</param>
		/// <param name="connectionFilter">A filter predicate that can be used to control which connections this message is sent to.</param>
		public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, System.Predicate<MessengerID> connectionFilter = null)
		{
			if (_closed) throw new System.ObjectDisposedException(GetType().Name, "The DelegateChannel has been closed.");
			_sendMessageCallback?.Invoke(data, mode, streamIndex, connectionFilter);
		}

		/// <summary>Sends a new mesasge to a specific connection on the channel.</summary>
		/// <param name="data">An object containing the data to be sent as a message byte array.</param>
		/// <param name="connection">The connection to deliver this message to.</param>
		/// <param name="mode">Which transmission mode to use when sending the message.</param>
		/// <param name="streamIndex">The stream index to send the message on.</param>
		public override void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
		{
			if (_closed) throw new System.ObjectDisposedException(GetType().Name, "The DelegateChannel has been closed.");
			_sendMessageToCallback?.Invoke(data, connection, mode, streamIndex);
		}

		/// <summary>Removes the next message waiting on this channel from the queue, and returns it to the caller.</summary>
		/// <returns>Next message in the channel's queue, or null if the queue is empty.</returns>
		/// <remarks>
		/// Each call to DequeueMessage should be matched with a call to <see cref="Message.Release"/> when the returned object
		/// is no longer needed by the client code.
		/// </remarks>
		public override Message DequeueMessage()
		{
			if (_closed) throw new System.ObjectDisposedException(GetType().Name, "The DelegateChannel has been closed.");
			if (_receivedMessages.Count == 0) return null;
			var ret = _receivedMessages.Dequeue();
			InvokeMessageDequeued();
			return ret;
		}

		/// <summary>
		/// Provides the channel with a new message to be added to the queue to be handled by the client application.
		/// </summary>
		/// <param name="message">Message object received by the caller.</param>
		/// <remarks>The message being received here is retained by the DelegateChannel until DequeueMessage is called.</remarks>
		public void ReceiveMessage(Message message)
		{
			InvokeMessageReceived(message, out var retain);
			if(retain)
			{
				message.Retain();
				_receivedMessages.Enqueue(message);
				InvokeMessageEnqueued();
			}
		}

		/// <summary>
		/// Returns the ideal size that should be used for messages being sent via this channel.
		/// </summary>
		/// <param name="mode">Transmission mode of the message being sent.</param>
		/// <returns>The assumed ideal length for messages of the specified type.</returns>
		public override int GetIdealMessageLength(TransmitMode mode)
		{
			return _idealMessageLength;
		}
	}
}
