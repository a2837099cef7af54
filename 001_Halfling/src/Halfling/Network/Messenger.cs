#region Using Statements

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Halfling.Debug;
using Halfling.Timing;

#endregion

namespace Halfling.Network
{
    /// <summary>
    /// A programmatic facility for multiplayer games, a Messenger handles the network protocol; you supply it with 
    /// Connection objects that provide a physical network communication channel (sockets, for example), and the 
    /// messenger reads and writes messages across the network.
    /// </summary>
    public partial class Messenger : IEnumerable<Connection>
    {
        /// <summary>
        /// Raised when a connection is opened. The event's args' Connection property will be the newly opened Connection.
        /// </summary>
        public event EventHandler<ConnectionEventArgs<Connection>> ConnectionOpened;
        /// <summary>
        /// Raised when a connection is closed. The event's args' Connection property will be the connection that was closed.
        /// </summary>
        public event EventHandler<ConnectionClosedEventArgs<Connection>> ConnectionClosed;
        /// <summary>
        /// Raised right before messages are received.
        /// </summary>
        public event EventHandler<EventArgs> BeforeReceiveMessages;
        /// <summary>
        /// Raised right after messages are received.
        /// </summary>
        public event EventHandler<EventArgs> AfterReceiveMessages;
        /// <summary>
        /// Raised right before messages are sent.
        /// </summary>
        public event EventHandler<EventArgs> BeforeSendMessages;
        /// <summary>
        /// Raised right after messages are sent.
        /// </summary>
        public event EventHandler<EventArgs> AfterSendMessages;

        /// <summary>
        /// Gets the number of connections to other messengers.
        /// </summary>
        public virtual int ConnectionCount => _connections.Count;

        /// <summary>
        /// Gets the connection to the Messenger with the specified id. If not connected, throws a KeyNotFoundException.
        /// </summary>
        public virtual Connection this[MessengerID messengerID] => _connections[messengerID];

        /// <summary>
        /// Time within the Messenger.
        /// </summary>
        public Time ClockTime => _clock.Time;

        /// <summary>
        /// Initializes a new instance of the Messenger class.
        /// </summary>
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

        /// <summary>
        /// Receives all incoming message synchronously, and invokes the appropriate events, this method blocks until 
        /// no more messages can be read.
        /// </summary>
        public void ReceiveMessages()
        {
            _clock.Poll();

            BeforeReceiveMessages?.Invoke(this, EventArgs.Empty);

            HandlePendingConnections();
            HandlePendingDisconnections();

            foreach (InternalLocalConnection con in new List<InternalLocalConnection>(_connections.Values))
                con.ReceiveMessages();

            SubclassReceiveMessages();

            AfterReceiveMessages?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends all queued outgoing messages synchronously.
        /// </summary>
        public void SendMessages()
        {
            _clock.Poll();

            BeforeSendMessages?.Invoke(this, EventArgs.Empty);

            foreach (InternalLocalConnection con in _connections.Values)
                con.SendMessages();

            SubclassSendMessages();

            AfterSendMessages?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Receives and sends messages synchronously. Equivalent to calling ReceiveMessages() and then SendMessages().
        /// </summary>
        public void SendReceiveMessages()
        {
            ReceiveMessages();
            SendMessages();
        }

        /// <summary>
        /// Asynchronously initiates a connection to the specified target messenger. Once connected, ConnectionOpened events will be 
        /// raised by both sides of the connection.
        /// </summary>
        /// <returns>A LocalConnection that represents the connection from this side's point of view.</returns>
        public LocalConnection ConnectTo(Messenger target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (target == this)
                throw new ArgumentException("Target Messenger cannot be this same Messenger.", nameof(target));
            if (_connections.ContainsKey(target.UniqueID) || _pendingConnections.Any(c => c.TargetID == target.UniqueID))
                throw new ArgumentException(string.Format("Already connected to messenger with ID {0}.", target.UniqueID));

            InternalLocalConnection thisConnection = new InternalLocalConnection(target.UniqueID, this);
            InternalLocalConnection targetConnection = new InternalLocalConnection(UniqueID, target, thisConnection);

            _connections.Add(thisConnection.TargetID, thisConnection);
            InvokeConnectionOpened(thisConnection);
            LocalConnections.InvokeConnectionOpened(thisConnection);
            target._pendingConnections.Enqueue(targetConnection);
            return thisConnection;
        }

        /// <summary>
        /// Closes the connecting between this Messenger and the Messenger with the specified UniqueID (if any such is connected).
        /// </summary>
        public virtual void CloseConnection(MessengerID messengerID)
        {
            if (!IsConnectedTo(messengerID))
                throw new InvalidOperationException(string.Format("Connection {0} is not open.", messengerID));

            InternalLocalConnection connection = _connections[messengerID];
            connection.Close();
        }

        /// <summary>
        /// Closes all active connections.
        /// </summary>
        public void CloseAllConnections()
        {
            foreach (Connection connection in new List<Connection>(this))
                CloseConnection(connection.TargetID);
        }

        /// <summary>
        /// Determines whether or not this Messenger is currently connected to the specified Messenger.
        /// </summary>
        public virtual bool IsConnectedTo(MessengerID messengerID)
        {
            return _connections.ContainsKey(messengerID);
        }

        /// <summary>
        /// Gets the connection enumerator.
        /// </summary>
        public virtual IEnumerator<Connection> GetEnumerator()
        {
            return LocalConnections.Cast<Connection>().GetEnumerator();
        }
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns a string containing informational debug text.
        /// </summary>
        public virtual string GetDebugText()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().Name + "\n");
            foreach (Connection c in this)
                sb.Append("\tConnection: " + c.GetDebugText() + "\n");
            return sb.ToString();
        }

        /// <summary>
        /// Gets a ChannelSplitter8 that allows you to send messages to individual
        /// connections of a messenger (using the ConnectionFilter), or to all connections.
        /// </summary>
        public ChannelSplitter8 GetMulticastSplitter()
        {
            if (_multicastSplitter == null)
                _multicastSplitter = new ChannelSplitter8(Multicaster, 0);
            return _multicastSplitter;
        }

        /// <summary>
        /// Returns a task that can be awaited to wait for a certain time interval to pass relative to the Clock time. Please note 
        /// that the  implementation is not very high performance, and that using Task.Delay() is an easy alternate way to accomplish 
        /// the same task.
        /// </summary>
        public Task UntilElapsed(Time elapsed)
        {
            return _clock.UntilElapsed(elapsed);
        }

        /// <summary>
        /// Returns a task that can be awaited to wait until a certain clock time has been reached. Please note that the implementation 
        /// is not very high performance, and that using Task.Delay() is an easy alternate way to accomplish the same task.
        /// </summary>
        public Task UntilTime(Time time)
        {
            return _clock.UntilTime(time);
        }

        private void HandlePendingConnections()
        {
            while (_pendingConnections.Count > 0)
            {
                InternalLocalConnection con = _pendingConnections.Dequeue();
                // the other side closed and reconnected before this messenger polled: its old connection ends here
                if (IsConnectedTo(con.TargetID))
                    CloseConnection(con.TargetID);
                _connections.Add(con.TargetID, con);
                InvokeConnectionOpened(con);
                LocalConnections.InvokeConnectionOpened(con);
            }
        }

        private void HandlePendingDisconnections()
        {
            while (_pendingDisconnections.Count > 0)
            {
                MessengerID id = _pendingDisconnections.Dequeue();
                // the other side may have connected again since it closed; that new connection stays
                if (IsConnectedTo(id) && !_connections[id].TargetMessenger.IsConnectedTo(UniqueID))
                    CloseConnection(id);
            }
        }

        /// <summary>
        /// Invoked after main Messenger logic has executed as part of ReceiveMessages(). Can be overridden in a subclass.
        /// </summary>
        protected virtual void SubclassReceiveMessages()
        {
        }

        /// <summary>
        /// Invoked after main Messenger logic has executed as part of SendMessages(). Can be overridden in a subclass.
        /// </summary>
        protected virtual void SubclassSendMessages()
        {
        }

        /// <summary>
        /// Invokes the ConnectionOpenEvent. This should be called by subclasses.
        /// </summary>
        /// <param name="connection">The new Connection object.</param>
        protected void InvokeConnectionOpened(Connection connection)
        {
            ConnectionOpened?.Invoke(this, new ConnectionEventArgs<Connection>(connection));
        }

        /// <summary>
        /// Raises the ConnectionClosed event for the given connection, passing the given arguments.
        /// </summary>
        protected void InvokeConnectionClosed(Connection connection, DisconnectionCause cause, Message message)
        {
            ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<Connection>(connection, cause, message));
        }

        private partial class InternalLocalConnection : LocalConnection
        {
            public override int QueuedMessageCount => _receivedMessages.Count;

            public override Messenger TargetMessenger => _target.LocalMessenger;

            public InternalLocalConnection(MessengerID id, Messenger localMessenger)
                : base(id, localMessenger)
            {
                _queuedOutgoingMessages = new Queue<Message>();
                _queuedIncomingMessages = new Queue<Message>();
                _receivedMessages = new Queue<Message>();
            }

            public InternalLocalConnection(MessengerID id, Messenger localMessenger, InternalLocalConnection target)
                : this(id, localMessenger)
            {
                if (target._target == null)
                {
                    target._target = this;
                    _target = target;
                }
                else
                    throw new Exception("Internal Error: The specified target already has a target.");
            }

            public override void Close()
            {
                if (IsOpen)
                {
                    LocalMessenger._connections.Remove(TargetID);
                    LocalMessenger.InvokeConnectionClosed(this, DisconnectionCause.DeliberateLocal, null);
                    LocalMessenger.LocalConnections.InvokeConnectionClosed(this, DisconnectionCause.DeliberateLocal, null);
                    InvokeClosed(DisconnectionCause.DeliberateLocal, null);
                    TargetMessenger._pendingDisconnections.Enqueue(LocalMessenger.UniqueID);
                }
            }

            public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
            {
                if (data == null)
                    throw new ArgumentNullException("data");
                if (!IsOpen)
                    throw new InvalidOperationException("Cannot send messages through an unopened connection.");

                Message msg = Message.Alloc(data, LocalMessenger.UniqueID, (IPEndPoint)null, (IChannel)null, mode, streamIndex);
                _queuedOutgoingMessages.Enqueue(msg);
            }

            public override Message DequeueMessage()
            {
                if (!IsOpen)
                    throw new InvalidOperationException("Cannot send messages through an unopened connection.");
                if (_receivedMessages.Count == 0)
                    throw new InvalidOperationException("There are no queued messages to receive.");

                Message msg = _receivedMessages.Dequeue();
                InvokeMessageDequeued();
                return msg;
            }

            public void ReceiveMessages()
            {
                while (_queuedIncomingMessages.Count > 0)
                {
                    Message msg = _queuedIncomingMessages.Dequeue();
                    InvokeMessageReceived(msg, out bool forwardToClient);
                    if (forwardToClient)
                    {
                        _receivedMessages.Enqueue(msg);
                        InvokeMessageEnqueued();
                    }
                    else
                        msg.Release();
                }
            }

            public void SendMessages()
            {
                while (_queuedOutgoingMessages.Count > 0)
                {
                    Message msg = _queuedOutgoingMessages.Dequeue();
                    _target._queuedIncomingMessages.Enqueue(msg);
                }
            }

            public override int GetIdealMessageLength(TransmitMode mode)
            {
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Manages LocalConnections to a Messenger.
    /// </summary>
        public sealed partial class LocalConnectionManager : IEnumerable<LocalConnection>
        {
            /// <summary>
            /// Raised when a connection is opened. The event's args' Connection property will be the newly opened connection.
            /// </summary>
            public event EventHandler<ConnectionEventArgs<LocalConnection>> ConnectionOpened;

            /// <summary>
            /// Raised when a connection is closed. The event's args' Connection property will be the connection that was closed.
            /// </summary>
            public event EventHandler<ConnectionClosedEventArgs<LocalConnection>> ConnectionClosed;

            /// <summary>
            /// Gets the number of connections to other Messengers.
            /// </summary>
            public int ConnectionCount => _mes._connections.Count;

            /// <summary>
            /// Gets a connection to the specified Messenger. If there is no connection to the specified Messenger, throws a KeyNotFoundException.
            /// </summary>
            public LocalConnection this[MessengerID messengerID] => _mes._connections[messengerID];

            internal LocalConnectionManager(Messenger mes)
            {
                _mes = mes;
            }

            /// <summary>
            /// Closes the connection between the Messenger that this LocalConnection belongs to, and the Messenger with the specified ID.
            /// </summary>
            /// <param name="messengerID">The ID of the Messenger to disconnect from.</param>
            public void CloseConnection(MessengerID messengerID)
            {
                if (!IsConnectedTo(messengerID))
                    throw new InvalidOperationException("The specified LocalConnection is not connected to the Messenger");
                _mes.CloseConnection(messengerID);
            }

            /// <summary>
            /// Closes all connections connected to this Messenger.
            /// </summary>
            public void CloseAllConnections()
            {
                foreach (var connection in new List<LocalConnection>(this))
                    connection.Close();
            }

            /// <summary>
            /// Determines whether or not this Messenger is currently connected to the Messenger with the given MessengerID.
            /// </summary>
            public bool IsConnectedTo(MessengerID messengerID)
            {
                return _mes._connections.ContainsKey(messengerID);
            }

            /// <summary>
            /// Gets the collection enumerator.
            /// </summary>
            public IEnumerator<LocalConnection> GetEnumerator()
            {
                return _mes._connections.Values.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Invokes the ConnectionOpenEvent.
            /// </summary>
            /// <param name="connection">The new Connection object.</param>
            internal void InvokeConnectionOpened(LocalConnection connection)
            {
                ConnectionOpened?.Invoke(this, new ConnectionEventArgs<LocalConnection>(connection));
            }

            /// <summary>
            /// Raises the ConnectionClosed event for the given connection, passing the given arguments.
            /// </summary>
            internal void InvokeConnectionClosed(LocalConnection connection, DisconnectionCause cause, Message message)
            {
                ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<LocalConnection>(connection, cause, message));
            }
        }
    }
}
