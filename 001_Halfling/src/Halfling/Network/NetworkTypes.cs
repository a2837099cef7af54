#region Using Statements

using System;
using System.Collections.Generic;
using System.Net;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// How a message is delivered.
	/// </summary>
	public enum TransmitMode : byte
	{
		/// <summary>Delivered at most once, in any order, possibly not at all.</summary>
		UnreliableUnordered = 0,
		/// <summary>Delivered at most once; older messages arriving after newer ones are dropped.</summary>
		Unreliable = 1,
		/// <summary>Delivered exactly once, in order.</summary>
		Reliable = 2,
		/// <summary>No delivery guarantee requested.</summary>
		None = 3,
	}

	/// <summary>
	/// The kind of a message on the wire of a NetworkMessenger.
	/// </summary>
	public enum MessageType : byte
	{
		ConnectionRequest,
		ConnectionAccept,
		ConnectionDeny,
		ConnectionClose,
		Ping,
		PingReturn,
		Ack,
		ReliableUserMessage,
		UnreliableUserMessage,
		UnreliableUnorderedUserMessage,
		ReliableSplitMessageHeader,
		ReliableSplitMessageFragment,
		UnreliableSplitMessageHeader,
		UnreliableSplitMessageFragment,
		UnreliableUnorderedSplitMessageHeader,
		UnreliableUnorderedSplitMessageFragment,
	}

	/// <summary>
	/// Why a connection was closed.
	/// </summary>
	public enum DisconnectionCause
	{
		DeliberateLocal,
		DeliberateRemote,
		NotResponding,
		Local,
		Closed,
		Timeout,
	}

	/// <summary>
	/// The answer to a connection request.
	/// </summary>
	public enum ConnectionResponse
	{
		Accepted,
		Denied,
		TimedOut,
		Canceled,
		Established,
	}

	/// <summary>
	/// The life cycle of a NetworkMessenger's networking.
	/// </summary>
	public enum NetworkMessengerState
	{
		NotInitialized,
		Initializing,
		Initialized,
		ShuttingDown,
	}

	/// <summary>
	/// Handles a packet that a socket received (called on a socket thread).
	/// </summary>
	public delegate void PacketReceiveHandler(MessageData data, IPEndPoint sender);

	/// <summary>
	/// A datagram socket that a NetworkMessenger sends and receives packets through.
	/// </summary>
	public interface IVirtualSocket : IDisposable
	{
		event PacketReceiveHandler PacketReceivedAsync;

		int MaxPacketSize { get; }

		void SendPacket(MessageData data, IPEndPoint destination);

		void Close();
	}

	/// <summary>
	/// A two-way channel of messages.
	/// </summary>
	public interface IChannel : IDisposable
	{
		event EventHandler<MessageReceivedEventArgs> MessageReceived;
		event EventHandler<EventArgs> MessageEnqueued;
		event EventHandler<EventArgs> MessageDequeued;
		event EventHandler<EventArgs> Closed;

		int QueuedMessageCount { get; }

		bool IsOpen { get; }

		IEnumerable<Connection> Connections { get; }

		void Close();

		void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null);

		void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0);

		Message DequeueMessage();

		int GetIdealMessageLength(TransmitMode mode);
	}
}
