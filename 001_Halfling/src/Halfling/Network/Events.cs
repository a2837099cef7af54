using Halfling.Serialization;
using Halfling.Utilities;
using System;
using System.Net;

namespace Halfling.Network
{
	#region Messenger Events

	/// <summary>
	/// Provides data for events involving a connection.
	/// </summary>
	/// <typeparam name="TConnection">Type of the <see cref="Connection" /> provided to events.</typeparam>
	public class ConnectionEventArgs<TConnection> : EventArgs
		where TConnection : Connection
	{
		/// <summary>
		/// The connection that raised an event.
		/// </summary>
		public TConnection Connection
		{
			get;
			private set;
		}

		/// <summary>
		/// Create a <see cref="ConnectionEventArgs" />.
		/// </summary>
		/// <param name="connection">The connection that raised the event.</param>
		public ConnectionEventArgs(TConnection connection)
		{
			this.Connection = connection;
		}
	}

	/// <summary>
	/// Provides data for the <see cref="Connection.ConnectionClosed" /> event.
	/// </summary>
	/// <typeparam name="TConnection">Type of the <see cref="Connection" /> provided to events.</typeparam>
	public class ConnectionClosedEventArgs<TConnection> : ConnectionEventArgs<TConnection>
		where TConnection : Connection
	{
		/// <summary>
		/// The reason why the connection was ended.
		/// </summary>
		public DisconnectionCause Cause
		{
			get;
			private set;
		}

		/// <summary>
		/// The message donated with the closing, if any.
		/// </summary>
		public Message Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Create a <see cref="ConnectionClosedEventArgs" />.
		/// </summary>
		/// <param name="cause">The reason why the connection was closed.</param>
		/// <param name="message">The message donated with the closing, if any.</param>
		public ConnectionClosedEventArgs(TConnection connection, DisconnectionCause cause, Message message)
			: base(connection)
		{
			Cause = cause;
			Message = message;
		}
	}

	/// <summary>
	/// Provides data for the <see cref="Messenger.ConnectionRequested" /> event.
	/// </summary>
	public class ConnectionRequestedEventArgs : ConnectionEventArgs<RemoteConnection>
	{
		/// <summary>
		/// The connection request message.
		/// </summary>
		public Message Message
		{
			get;
			private set;
		}

		private readonly Action<MessageData> _acceptCallback;
		private readonly Action<MessageData> _denyCallback;

		/// <summary>
		/// Create a <see cref="ConnectionRequestedEventArgs" />.
		/// </summary>
		public ConnectionRequestedEventArgs(
			RemoteConnection connection,
			Message message,
			Action<MessageData> acceptCallback,
			Action<MessageData> denyCallback)
			: base(connection)
		{
			if (acceptCallback == null)
				throw new ArgumentNullException(nameof(acceptCallback));
			if (denyCallback == null)
				throw new ArgumentNullException(nameof(denyCallback));

			Message = message;
			_acceptCallback = acceptCallback;
			_denyCallback = denyCallback;
		}

		/// <summary>
		/// Accept the connection request. This will cause the connection to become operational.
		/// </summary>
		/// <param name="returnMessage">The message to donate with the accepted request, if any.</param>
		public void Accept(MessageData returnMessage = null)
		{
			_acceptCallback(returnMessage);
		}

		/// <summary>
		/// Deny the connection request.
		/// </summary>
		/// <param name="returnMessage">The message to donate with the denied request, if any.</param>
		public void Deny(MessageData returnMessage = null)
		{
			_denyCallback(returnMessage);
		}
	}

	/// <summary>
	/// Provides data for the <see cref="Messenger.ConnectionAccepted" /> event.
	/// </summary>
	public class ConnectionAcceptedEventArgs : ConnectionEventArgs<RemoteConnection>
	{
		/// <summary>
		/// The message sent with the acceptance, if any.
		/// </summary>
		public Message Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Create a <see cref="ConnectionAcceptedEventArgs" />.
		/// </summary>
		/// <param name="message">The message sent with the acceptance, if any.</param>
		public ConnectionAcceptedEventArgs(RemoteConnection connection, Message message)
			: base(connection)
		{
			Message = message;
		}
	}

	/// <summary>
	/// Provides data for the <see cref="Messenger.ConnectionDenied" /> event.
	/// </summary>
	public class ConnectionDeniedEventArgs : EndPointEventArgs
	{
		/// <summary>
		/// The message sent with the denial, if any.
		/// </summary>
		public Message Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Create a <see cref="ConnectionDeniedEventArgs" />.
		/// </summary>
		/// <param name="ep">The remote end point.</param>
		/// <param name="message">The message sent with the denial, if any.</param>
		public ConnectionDeniedEventArgs(IPEndPoint ep, Message message)
			: base(ep)
		{
			Message = message;
		}
	}

	/// <summary>
	/// Provides data for events involving an <see cref="IPEndPoint" />.
	/// </summary>
	public class EndPointEventArgs : EventArgs
	{
		/// <summary>
		/// The end point involved in the event.
		/// </summary>
		public IPEndPoint IPEndPoint
		{
			get;
			private set;
		}

		/// <summary>
		/// Create an <see cref="EndPointEventArgs" /> with the given end point.
		/// </summary>
		/// <param name="ep">The end point involved in the event.</param>
		public EndPointEventArgs(IPEndPoint ep)
		{
			IPEndPoint = ep;
		}
	}

	#endregion

	#region Channel Event

	/// <summary>
	/// Provides data for the <see cref="IChannel.MessageReceived" /> event.
	/// </summary>
	public class MessageReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// The received message.
		/// </summary>
		public Message Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Whether or not the message should be enqueued rather than trigger an event.
		/// </summary>
		public bool Enqueue
		{
			get;
			set;
		}

		/// <summary>
		/// Create a <see cref="MessageReceivedEventArgs" />.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		/// <param name="enqueue">
		/// Whether or not the message will be enqueued with the <see cref="IChannel" />.
		/// </param>
		public MessageReceivedEventArgs(Message message, bool enqueue)
		{
			Message = message;
			Enqueue = enqueue;
		}
	}

	/// <summary>
	/// Provides data for the <see cref="DeserializedChannel{TObject}.MessageReceived" /> event.
	/// </summary>
	public class DeserializedMessageReceivedEventArgs<TObject>
		: MessageReceivedEventArgs
		where TObject : new()
	{
		/// <summary>
		/// The received message.
		/// </summary>
		public new DeserializedMessage<TObject> Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Create a <see cref="DeserializedMessageReceivedEventArgs" />.
		/// </summary>
		/// <param name="message">The received message.</param>
		/// <param name="enqueue">
		/// Whether or not the message will be enqueued with the <see cref="DeserializedChannel{TObject}" />.
		/// </param>
		public DeserializedMessageReceivedEventArgs(
			DeserializedMessage<TObject> message,
			bool enqueue)
			: base(message, enqueue)
		{
			Message = message;
		}
	}
	#endregion

	#region MultiChannel Event

	/// <summary>
	/// The exception that is thrown when a message cannot be routed to its sub-Channel.
	/// </summary>
	public class RoutingException<TIdentifier>
		: Exception
	{
		public TIdentifier ChannelID
		{
			get;
			private set;
		}

		public RoutingException(TIdentifier channelID)
			: base($"Could not route message to sub-Channel {channelID} because that channel does not exist.")
		{
			ChannelID = channelID;
		}
	}
	#endregion
}
