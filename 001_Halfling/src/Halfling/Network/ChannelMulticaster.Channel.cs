#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Halfling.Network
{
    /// <summary>
    /// A channel multicaster combines all the incoming messages from another channel, in addition to offering
    /// the ability to send outgoing messages to other channels (by default, all channels). It's most useful as
    /// a way to send messages to a Messenger's connections. 
    /// </summary>
    public partial class ChannelMulticaster : IChannel, IDisposable
    {
        #region Events

        /// <summary>
        /// Raised when a message is received.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        /// <summary>
        /// Raised when a message is enqueued if AutoForward is false.
        /// </summary>
        public event EventHandler<EventArgs> MessageEnqueued;
        /// <summary>
        /// Raised when a message is dequeued using Dequeue() if AutoForward is false.
        /// </summary>
        public event EventHandler<EventArgs> MessageDequeued;
        /// <summary>
        /// Never raised, since a ChannelMulticaster cannot be closed.
        /// </summary>
        event EventHandler<EventArgs> IChannel.Closed
        {
            add { }
            remove { }
        }
        #endregion

        /// <summary>
        /// (See IChannel documentation.) If AutoForward is false, gets the number of messages that are queued. If AutoForward is true, the value will always be 0.
        /// </summary>
        public int QueuedMessageCount => _combiner.QueuedMessageCount;

        bool IChannel.IsOpen => true;

        /// <summary>
        /// If AutoForward is true, then all new messages are forwarded, and no messages are enqueued;
        /// then invoking DequeueMessage() with AutoForward will throw an InvalidOperationException.
        /// If AutoForward is false, then all new messages are enqueued.
        /// </summary>
        public bool AutoForward
        {
            get { return _combiner.AutoForward; }
            set { _combiner.AutoForward = value; }
        }
        
        /// <summary>
        /// Returns an enumerable collection of the connections of this multicaster.
        /// </summary>
        public IEnumerable<Connection> Connections => _combiner.Connections;

        internal ChannelMulticaster(Messenger mes)
        {
            if (mes == null)
                throw new ArgumentNullException(nameof(mes));

            _combiner = new ChannelCombiner(mes);
            _combiner.MessageReceived += OnMessageReceived;
            _combiner.MessageEnqueued += OnMessageEnqueued;
            _combiner.MessageDequeued += OnMessageDequeued;
            mes.ConnectionOpened += OnConnectionOpened;
            mes.ConnectionClosed += OnConnectionClosed;
        }

        /// <summary>
        /// You cannot dispose this object and it will throw a NotSupportedException.
        /// </summary>
        public void Dispose()
        {
            throw new NotSupportedException("ChannelMulticasters cannot be closed.");
        }

        /// <summary>
        /// You cannot close this object and it will throw a NotSupportedException.
        /// </summary>
        void IChannel.Close()
        {
            throw new NotSupportedException("ChannelMulticasters cannot be closed.");
        }

        /// <summary>
        /// Sends a message to all connections that match the connectionFilter (or all connections if no filter is given).
        /// The connectionFilter, if present, takes one parameter, the ID of the Messenger that is generating the message.
        /// </summary>
        public void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null)
        {
            _combiner.SendMessage(data, mode, streamIndex, connectionFilter);
        }

        /// <summary>
        /// Sends a message but specifies that the message should be enqueued only to the given connection.
        /// Caution: Do not use the Connection object to call SendMessage() within the same time tick that you've called SendMessageTo().
        /// Currently, the implementation places the message at the outgoing level instead of the incoming queue.
        /// </summary>
        public void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
        {
            _combiner.SendMessageTo(data, connection, mode, streamIndex);
        }

        /// <summary>
        /// (See IChannel documentation.) If AutoForward is false, removes a message from the front of the queue and returns it.
        /// If AutoForward is true, will always throw an InvalidOperationException.
        /// </summary>
        public Message DequeueMessage()
        {
            return _combiner.DequeueMessage();
        }

        /// <summary>
        /// Gets the ideal or preferred number of bytes per message. If transmitMode is sequenced or reliable sequenced,
        /// will most likely be low. If transmitMode is reliable or unreliable, will be medium. If transmitMode is unreliable
        /// ordered, return value will most likely be high (or int.MaxValue to indicate no limit).
        /// </summary>
        public int GetIdealMessageLength(TransmitMode mode) => _combiner.GetIdealMessageLength(mode);

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e) => MessageReceived?.Invoke(this, e);
        private void OnMessageEnqueued(object sender, EventArgs e) => MessageEnqueued?.Invoke(this, e);
        private void OnMessageDequeued(object sender, EventArgs e) => MessageDequeued?.Invoke(this, e);
        private void OnConnectionOpened(object sender, ConnectionEventArgs<Connection> e) => _combiner.Add(e.Connection);
        private void OnConnectionClosed(object sender, ConnectionClosedEventArgs<Connection> e) => _combiner.Remove(e.Connection);
    }
}
