/*
 * Connects messengers in the same process through paired in-memory connections and moves messages
 * between them in explicit update steps. ConnectTo registers one side at once and queues the
 * mirrored side on the target, which adopts it on its next ReceiveMessages. Closing likewise
 * queues the closer's ID on the peer. A sent message waits in the sender-side outgoing queue until
 * the sender's SendMessages moves it to the peer connection's incoming queue. It then waits until
 * the receiver's ReceiveMessages raises MessageReceived and queues it for DequeueMessage. Each
 * ReceiveMessages call handles pending connections and disconnections before it reads messages.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.Timing;

namespace Halfling.Network
{
	public partial class Messenger : IEnumerable<Connection>
	{
		/// <summary>
		/// One end of a linked pair: each end belongs to one messenger and reaches the other end
		/// through _target.
		/// </summary>
		private class InternalLocalConnection : LocalConnection
		{
			/// <summary>
			/// Messages sent from this end, waiting for the owning messenger's SendMessages.
			/// </summary>
			private readonly Queue<Message> _queuedOutgoingMessages;
			/// <summary>
			/// Messages handed over by the other end, waiting for the owning messenger's
			/// ReceiveMessages.
			/// </summary>
			private readonly Queue<Message> _queuedIncomingMessages;
			/// <summary>
			/// Messages that passed MessageReceived and now wait for DequeueMessage;
			/// QueuedMessageCount reports the size of this queue.
			/// </summary>
			private readonly Queue<Message> _receivedMessages;

			private InternalLocalConnection _target;


			public override int QueuedMessageCount => _receivedMessages.Count;
			public override Messenger TargetMessenger => _target.LocalMessenger;


			public InternalLocalConnection(MessengerID id, Messenger localMessenger) : base(id, localMessenger)
			{
				_queuedOutgoingMessages = new Queue<Message>();
				_queuedIncomingMessages = new Queue<Message>();
				_receivedMessages = new Queue<Message>();
			}
			/// <summary>
			/// Creates the second end and links both ends to each other. A target that is already
			/// linked is rejected, so each end pairs with exactly one other end.
			/// </summary>
			public InternalLocalConnection(MessengerID id, Messenger localMessenger, InternalLocalConnection target) : this(id, localMessenger)
			{
				if (target._target == null)
				{
					target._target = this;
					_target = target;
				}
				else
				{
					throw new Exception("Internal Error: The specified target already has a target.");
				}
			}

			public override void Close()
			{
				if (IsOpen)
				{
					// Only this side's entry is removed here; the peer learns of the close through
					// its pending disconnection queue on its next ReceiveMessages.
					LocalMessenger._connections.Remove(TargetID);

					LocalMessenger.InvokeConnectionClosed(this, DisconnectionCause.DeliberateLocal, null);
					LocalMessenger.LocalConnections.InvokeConnectionClosed(this, DisconnectionCause.DeliberateLocal, null);
					InvokeClosed(DisconnectionCause.DeliberateLocal, null);

					TargetMessenger._pendingDisconnections.Enqueue(LocalMessenger.UniqueID);
				}
			}

			public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
			{
				if (data == null) throw new ArgumentNullException(nameof(data));
				if (!IsOpen) throw new InvalidOperationException("Cannot send messages through an unopened connection.");

				// The sender ID is this messenger's, and no IP endpoint or source channel is set
				// for an in-process connection; the message retains its own reference to data.
				Message message = Message.Alloc(data, LocalMessenger.UniqueID, null, null, mode, streamIndex);
				_queuedOutgoingMessages.Enqueue(message);
			}

			public override Message DequeueMessage()
			{
				if (!IsOpen) throw new InvalidOperationException("Cannot send messages through an unopened connection.");

				// An empty queue throws instead of returning null, so callers check
				// QueuedMessageCount first.
				if (_receivedMessages.Count == 0) throw new InvalidOperationException("There are no queued messages to receive.");
				Message message = _receivedMessages.Dequeue();
				InvokeMessageDequeued();
				return message;
			}

			public void ReceiveMessages()
			{
				while (_queuedIncomingMessages.Count > 0)
				{
					Message message = _queuedIncomingMessages.Dequeue();
					// A handler can refuse the message; a refused message is released here instead
					// of being queued.
					InvokeMessageReceived(message, out bool enqueue);
					if (enqueue)
					{
						_receivedMessages.Enqueue(message);
						InvokeMessageEnqueued();
					}
					else
					{
						message.Release();
					}
				}
			}

			public void SendMessages()
			{
				while (_queuedOutgoingMessages.Count > 0)
				{
					Message message = _queuedOutgoingMessages.Dequeue();
					// The same Message object moves to the peer's incoming queue without being
					// copied, and it becomes visible there only after the peer messenger runs
					// ReceiveMessages.
					_target._queuedIncomingMessages.Enqueue(message);
				}
			}

			public override int GetIdealMessageLength(TransmitMode mode)
			{
				// This in-process connection always reports no length limit, whatever the mode.
				return int.MaxValue;
			}
		}


		/// <summary>
		/// Connection ends opened toward this messenger by other messengers, adopted on the next
		/// ReceiveMessages.
		/// </summary>
		private readonly Queue<InternalLocalConnection> _pendingConnections;
		/// <summary>
		/// IDs of peers that closed their side, handled on the next ReceiveMessages.
		/// </summary>
		private readonly Queue<MessengerID> _pendingDisconnections;

		/// <summary>
		/// Open connections keyed by the peer messenger's ID, so there is at most one per peer.
		/// </summary>
		private readonly Dictionary<MessengerID, InternalLocalConnection> _connections;

		private LocalConnectionManager _localConns;

		private readonly Clock _clock;

		private ChannelSplitter8 _multicastSplitter;


		#region Events

		public event EventHandler<ConnectionEventArgs<Connection>> ConnectionOpened;
		public event EventHandler<ConnectionClosedEventArgs<Connection>> ConnectionClosed;

		public event EventHandler<EventArgs> BeforeReceiveMessages;
		public event EventHandler<EventArgs> AfterReceiveMessages;

		public event EventHandler<EventArgs> BeforeSendMessages;
		public event EventHandler<EventArgs> AfterSendMessages;

		#endregion


		#region Properties

		public virtual int ConnectionCount => _connections.Count;

		public virtual Connection this[MessengerID messengerID] => _connections[messengerID];

		/// <summary>
		/// _clock is polled at the start of both ReceiveMessages and SendMessages.
		/// </summary>
		public Time ClockTime => _clock.Time;

		#endregion


		public Messenger()
		{
			_pendingConnections = new Queue<InternalLocalConnection>();
			_pendingDisconnections = new Queue<MessengerID>();

			_connections = new Dictionary<MessengerID, InternalLocalConnection>();

			_clock = new HighResClock();

			UniqueID = MessengerID.NewRandom();
			LocalConnections = new LocalConnectionManager(this);
			Multicaster = new ChannelMulticaster(this);
		}


		#region Methods

		public void ReceiveMessages()
		{
			// Order matters: pending connections are adopted before messages are read, so a
			// message sent right after ConnectTo is delivered in the same call that opens the
			// receiving side.
			_clock.Poll();

			BeforeReceiveMessages?.Invoke(this, EventArgs.Empty);

			// connect to pending clients
			HandlePendingConnections();

			// handle disconnections
			HandlePendingDisconnections();

			// update receive events for local connections
			foreach (InternalLocalConnection conn in _connections.Values.ToList())
			{
				// A snapshot is iterated because MessageReceived handlers may close connections,
				// which removes entries from the dictionary during the loop.
				conn.ReceiveMessages();
			}

			SubclassReceiveMessages();

			AfterReceiveMessages?.Invoke(this, EventArgs.Empty);
		}

		public void SendMessages()
		{
			_clock.Poll();

			BeforeSendMessages?.Invoke(this, EventArgs.Empty);

			// update send events for local connections
			foreach (InternalLocalConnection conn in _connections.Values)
			{
				conn.SendMessages();
			}

			SubclassSendMessages();

			AfterSendMessages?.Invoke(this, EventArgs.Empty);
		}

		public void SendReceiveMessages()
		{
			// Receiving first means replies that handlers queue during receipt go out in the same
			// call.
			ReceiveMessages();
			SendMessages();
		}


		public LocalConnection ConnectTo(Messenger target)
		{
			if (target == null) throw new ArgumentNullException(nameof(target));
			if (target == this) throw new ArgumentException("Target Messenger cannot be this same Messenger.", nameof(target));
			// Both directions are checked: an existing link, or a connection the target opened
			// toward this messenger that is still pending here.
			if (_connections.ContainsKey(target.UniqueID) || _pendingConnections.Any(c => c.TargetID == target.UniqueID)) throw new ArgumentException(string.Format("Already connected to messenger with ID {0}.", target.UniqueID));

			InternalLocalConnection ourConnection = new InternalLocalConnection(target.UniqueID, this);
			// The mirrored end belongs to target, points back to this messenger, and is linked to
			// ourConnection by the constructor.
			InternalLocalConnection theirConnection = new InternalLocalConnection(this.UniqueID, target, ourConnection);

			_connections.Add(ourConnection.TargetID, ourConnection);
			InvokeConnectionOpened(ourConnection);
			LocalConnections.InvokeConnectionOpened(ourConnection);

			// The target sees this connection only after its next ReceiveMessages; until then
			// ConnectionOpened fires on this side alone.
			target._pendingConnections.Enqueue(theirConnection);

			return ourConnection;
		}

		public virtual void CloseConnection(MessengerID messengerID)
		{
			if (!IsConnectedTo(messengerID)) throw new InvalidOperationException(string.Format("Connection {0} is not open.", messengerID));

			InternalLocalConnection conn = _connections[messengerID];
			conn.Close();
		}

		public void CloseAllConnections()
		{
			// A copy is iterated because each close removes an entry from _connections.
			foreach (Connection conn in this.ToList())
			{
				CloseConnection(conn.TargetID);
			}
		}

		public virtual bool IsConnectedTo(MessengerID messengerID)
		{
			return _connections.ContainsKey(messengerID);
		}

		public LocalConnectionManager LocalConnections
		{
			get => _localConns;
			private set => _localConns = value;
		}

		/// <summary>
		/// A view over the same dictionary as the owning messenger, with its own open and close
		/// events raised alongside the messenger's.
		/// </summary>
		public sealed class LocalConnectionManager : IEnumerable<LocalConnection>
		{
			private readonly Messenger _mes;

			public event EventHandler<ConnectionEventArgs<LocalConnection>> ConnectionOpened;
			public event EventHandler<ConnectionClosedEventArgs<LocalConnection>> ConnectionClosed;


			public int ConnectionCount => _mes._connections.Count;
			public LocalConnection this[MessengerID messengerID] => _mes._connections[messengerID];

			internal LocalConnectionManager(Messenger mes)
			{
				_mes = mes;
			}

			public void CloseConnection(MessengerID messengerID)
			{
				if (!IsConnectedTo(messengerID)) throw new InvalidOperationException("The specified LocalConnection is not connected to the Messenger");
				_mes.CloseConnection(messengerID);
			}

			public void CloseAllConnections()
			{
				foreach (LocalConnection conn in this.ToList())
				{
					// Each connection closes itself directly, which ends in the same Close that
					// the messenger's CloseConnection calls.
					conn.Close();
				}
			}

			public bool IsConnectedTo(MessengerID messengerID)
			{
				return _mes._connections.ContainsKey(messengerID);
			}

			public IEnumerator<LocalConnection> GetEnumerator()
			{
				return _mes._connections.Values.GetEnumerator();
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			internal void InvokeConnectionOpened(LocalConnection connection)
			{
				ConnectionOpened?.Invoke(this, new ConnectionEventArgs<LocalConnection>(connection));
			}
			internal void InvokeConnectionClosed(LocalConnection connection, DisconnectionCause cause, Message message)
			{
				ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<LocalConnection>(connection, cause, message));
			}
		}

		/// <summary>
		/// Enumerates the same local connections, cast to Connection.
		/// </summary>
		public virtual IEnumerator<Connection> GetEnumerator()
		{ return LocalConnections.Cast<Connection>().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator()
		{ return GetEnumerator(); }

		public virtual string GetDebugText()
		{
			StringBuilder result = new StringBuilder();
			result.Append(GetType().Name + "\n");
			foreach (Connection conn in this)
				result.Append("\tConnection: " + conn.GetDebugText() + "\n");
			return result.ToString();
		}

		/// <summary>
		/// Gets a splitter connected to the <see cref="Multicaster"/>.
		/// </summary>
		/// <returns>A splitter connected to the <see cref="Multicaster"/>.</returns>
		public ChannelSplitter8 GetMulticastSplitter()
		{
			// Created on first request; the same instance is returned afterwards.
			if (_multicastSplitter == null)
				_multicastSplitter = new ChannelSplitter8(Multicaster, 0);
			return _multicastSplitter;
		}

		#region Clock

		public Task UntilElapsed(Time elapsed)
		{
			return _clock.UntilElapsed(elapsed);
		}
		public Task UntilTime(Time time)
		{
			return _clock.UntilTime(time);
		}

		#endregion

		#endregion

		#region Protected Methods

		/// <summary>
		/// Adopts ends queued by ConnectTo on other messengers and raises both sets of open events
		/// for each one.
		/// </summary>
		private void HandlePendingConnections()
		{
			while (_pendingConnections.Count > 0)
			{
				InternalLocalConnection conn = _pendingConnections.Dequeue();
				// the other side closed and reconnected before this messenger polled: its old connection ends here
				if (IsConnectedTo(conn.TargetID))
					CloseConnection(conn.TargetID);
				_connections.Add(conn.TargetID, conn);
				InvokeConnectionOpened(conn);
				LocalConnections.InvokeConnectionOpened(conn);
			}
		}

		private void HandlePendingDisconnections()
		{
			while (_pendingDisconnections.Count > 0)
			{
				MessengerID messengerID = _pendingDisconnections.Dequeue();
				// the other side may have connected again since it closed; that new connection stays
				if (IsConnectedTo(messengerID) && !_connections[messengerID].TargetMessenger.IsConnectedTo(UniqueID))
					CloseConnection(messengerID);
			}
		}

		protected virtual void SubclassReceiveMessages()
		{ /* sub-class can insert its own processing routines in the middle of the update loop */ }

		protected virtual void SubclassSendMessages()
		{ /* sub-class can insert its own processing routines in the middle of the update loop */ }

		protected void InvokeConnectionOpened(Connection connection)
		{
			ConnectionOpened?.Invoke(this, new ConnectionEventArgs<Connection>(connection));
		}
		protected void InvokeConnectionClosed(Connection connection, DisconnectionCause cause, Message message)
		{
			ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<Connection>(connection, cause, message));
		}

		#endregion
	}
}
