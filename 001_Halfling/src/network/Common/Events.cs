/*
 * Event argument types for connections opening and closing, for incoming connection requests that
 * can be accepted or denied, for the result of such a request, and for received messages. Args
 * about an existing connection extend ConnectionEventArgs, while the denial args carry only an IP
 * endpoint because no connection exists.
 */
using System;
using System.Net;

namespace Halfling.Network
{
	public partial class ConnectionEventArgs<TConnection> : EventArgs where TConnection : Connection
	{
		public ConnectionEventArgs(TConnection connection)
		{
			Connection = connection;
		}
	}

	public partial class ConnectionClosedEventArgs<TConnection> : ConnectionEventArgs<TConnection> where TConnection : Connection
	{
		public ConnectionClosedEventArgs(TConnection connection, DisconnectionCause cause, Message message) : base(connection)
		{
			Cause = cause;
			Message = message;
		}
	}


	public partial class ConnectionRequestedEventArgs : ConnectionEventArgs<RemoteConnection>
	{
		public ConnectionRequestedEventArgs(RemoteConnection connection, Message message, Action<MessageData> acceptCallback, Action<MessageData> denyCallback) : base(connection)
		{
			// Both callbacks are required because Accept and Deny call them without a check.
			if (acceptCallback == null) throw new ArgumentNullException(nameof(acceptCallback));
			if (denyCallback == null) throw new ArgumentNullException(nameof(denyCallback));

			Message = message;
			_acceptCallback = acceptCallback;
			_denyCallback = denyCallback;
		}


		/// <summary>
		/// Runs the accept action supplied by whoever raised the event; the optional reply is
		/// passed through as null when omitted.
		/// </summary>
		public void Accept(MessageData returnMessage = null)
		{
			_acceptCallback(returnMessage);
		}

		/// <summary>
		/// Same pattern as Accept, using the deny action.
		/// </summary>
		public void Deny(MessageData returnMessage = null)
		{
			_denyCallback(returnMessage);
		}
	}


	public partial class ConnectionAcceptedEventArgs : ConnectionEventArgs<RemoteConnection>
	{
		public ConnectionAcceptedEventArgs(RemoteConnection connection, Message message) : base(connection)
		{
			Message = message;
		}
	}


	public partial class ConnectionDeniedEventArgs : EndPointEventArgs
	{
		/// <summary>
		/// Denial has no connection object, so the remote endpoint identifies the peer instead.
		/// </summary>
		public ConnectionDeniedEventArgs(IPEndPoint ep, Message message) : base(ep)
		{
			Message = message;
		}
	}


	public partial class EndPointEventArgs : EventArgs
	{
		public EndPointEventArgs(IPEndPoint ep)
		{
			IPEndPoint = ep;
		}
	}

	public partial class MessageReceivedEventArgs : EventArgs
	{
		public MessageReceivedEventArgs(Message message, bool enqueue)
		{
			Message = message;
			Enqueue = enqueue;
		}
	}

	public partial class DeserializedMessageReceivedEventArgs<TObject> : MessageReceivedEventArgs
	{
		public DeserializedMessageReceivedEventArgs(DeserializedMessage<TObject> message, bool enqueue) : base(message, enqueue)
		{
			Message = message;
		}
	}
}
