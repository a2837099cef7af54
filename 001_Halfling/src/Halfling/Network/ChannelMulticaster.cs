/*
 * Keeps a ChannelCombiner's set of connections matched to a Messenger's open connections and
 * passes all sending, dequeuing and settings through to it. The constructor subscribes to the
 * combiner's message events and the messenger's connection events. From then on, each opened
 * connection is added and each closed one removed. The channel reports itself as always open and
 * refuses to be closed or disposed.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Network {
    public partial class ChannelMulticaster : IChannel, IDisposable {
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<EventArgs> MessageEnqueued;
        public event EventHandler<EventArgs> MessageDequeued;
        /// <summary>
        /// Handlers added to Closed are discarded, so subscribers are never notified; this fits a
        /// channel that cannot be closed.
        /// </summary>
        event EventHandler<EventArgs> IChannel.Closed {
            add { }
            remove { }
        }

        public int QueuedMessageCount {
            get { return _combiner.QueuedMessageCount; }
        }

        /// <summary>
        /// Always true, because Close and Dispose throw rather than shut the channel.
        /// </summary>
        bool IChannel.IsOpen {
            get { return true; }
        }

        public bool AutoForward {
            get { return _combiner.AutoForward; }
            set { _combiner.AutoForward = value; }
        }

        public IEnumerable<Connection> Connections {
            get { return _combiner.Connections; }
        }

        private readonly ChannelCombiner _combiner;

        /// <summary>
        /// The inner combiner and all event subscriptions are created here, so every other member
        /// depends on this constructor having run.
        /// </summary>
        internal ChannelMulticaster(Messenger mes) {
            if(mes == null) {
                throw new ArgumentNullException("mes");
            }

            _combiner = new ChannelCombiner(mes);
            _combiner.MessageReceived += OnMessageReceived;
            _combiner.MessageEnqueued += OnMessageEnqueued;
            _combiner.MessageDequeued += OnMessageDequeued;
            mes.ConnectionOpened += OnConnectionOpened;
            mes.ConnectionClosed += OnConnectionClosed;
        }

        /// <summary>
        /// Throws every time, so wrapping an instance in a using block makes its end throw.
        /// </summary>
        public void Dispose() {
            throw new NotSupportedException("ChannelMulticasters cannot be closed.");
        }

        void IChannel.Close() {
            throw new NotSupportedException("ChannelMulticasters cannot be closed.");
        }

        public void SendMessage(MessageData data, TransmitMode mode, Predicate<ConnectionID> connectionFilter = null) {
            _combiner.SendMessage(data, mode, connectionFilter);
        }

        public void SendMessageTo(MessageData data, TransmitMode mode, Connection connection) {
            _combiner.SendMessageTo(data, mode, connection);
        }

        public Message DequeueMessage() {
            return _combiner.DequeueMessage();
        }

        public int GetIdealMessageLength(TransmitMode mode) {
            return _combiner.GetIdealMessageLength(mode);
        }

        /// <summary>
        /// Re-raises with this as sender so subscribers see the multicaster, not the inner
        /// combiner.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
            if(this.MessageReceived != null) {
                this.MessageReceived(this, e);
            }
        }

        private void OnMessageEnqueued(object sender, EventArgs e) {
            if(this.MessageEnqueued != null) {
                this.MessageEnqueued(this, e);
            }
        }

        private void OnMessageDequeued(object sender, EventArgs e) {
            if(this.MessageDequeued != null) {
                this.MessageDequeued(this, e);
            }
        }

        /// <summary>
        /// Connections the messenger opens join the combiner, so later sends and dequeues include
        /// them.
        /// </summary>
        private void OnConnectionOpened(object sender, ConnectionEventArgs<Connection> e) {
            _combiner.Add(e.Connection);
        }

        private void OnConnectionClosed(object sender, ConnectionClosedEventArgs<Connection> e) {
            _combiner.Remove(e.Connection);
        }
    }
}
