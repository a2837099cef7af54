/*
 * Lets code outside any connection feed messages into a channel and handle its sends through
 * delegates. Sends are forwarded to the two callbacks given to the constructor. Incoming messages
 * arrive through ReceiveMessage, where event handlers decide whether each message is queued for
 * DequeueMessage. After Close, sends and dequeues throw, but ReceiveMessage does not check the
 * closed state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Network
{
    /// <summary>
    /// A channel that receives messages sent from delegates rather than being connected to a connection
    /// </summary>
    public partial class DelegateChannel : ChannelBase
    {
        /// <summary>
        /// First-in, first-out store of accepted messages; QueuedMessageCount reports its size.
        /// </summary>
        private Queue<Message> _receivedMessages;

        /// <summary>
        /// Either callback may be null, in which case the matching send does nothing once the
        /// closed check passes.
        /// </summary>
        private SendMessageCallback _sendMessageCallback;
        private SendMessageToCallback _sendMessageToCallback;
        /// <summary>
        /// The constructor always overwrites this default; the value is returned for every transmit
        /// mode.
        /// </summary>
        private int _idealMessageLength = 256;

        public override int QueuedMessageCount
        {
            get
            {
                return _receivedMessages.Count;
            }
        }

        public override bool IsOpen
        {
            get
            {
                return !_closed;
            }
        }

        public override IEnumerable<Connection> Connections
        {
            get
            {
                throw new NotSupportedException("A DelegateChannel is not aware of what connections can be sent to.");
            }
        }

        public DelegateChannel(SendMessageCallback sendMessageCallback, SendMessageToCallback sendMessageToCallback, int idealMessageLength = 256)
        {
            _receivedMessages = new Queue<Message>();
            _sendMessageCallback = sendMessageCallback;
            _sendMessageToCallback = sendMessageToCallback;
            _idealMessageLength = idealMessageLength;
        }

        public override void Close()
        {
            // This guard makes repeated Close calls harmless, so the closed event is raised only
            // once.
            if (!_closed)
            {
                _closed = true;
                InvokeClosed();
            }
        }

        public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null)
        {
            if (_closed)
            {
                throw new ObjectDisposedException(GetType().Name, "The DelegateChannel has been closed.");
            }

            _sendMessageCallback?.Invoke(data, mode, streamIndex, connectionFilter);
        }

        public override void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
        {
            if (_closed)
            {
                throw new ObjectDisposedException(GetType().Name, "The DelegateChannel has been closed.");
            }

            _sendMessageToCallback?.Invoke(data, connection, mode, streamIndex);
        }

        public override Message DequeueMessage()
        {
            if (_closed)
            {
                throw new ObjectDisposedException(GetType().Name, "The DelegateChannel has been closed.");
            }

            // Queue.Dequeue throws InvalidOperationException when empty, so callers should check
            // QueuedMessageCount first; the dequeued event follows only a successful removal.
            Message message = _receivedMessages.Dequeue();
            InvokeMessageDequeued();
            return message;
        }

        public void ReceiveMessage(Message message)
        {
            // Handlers set shouldEnqueue; when it is false, the message is neither retained nor
            // queued.
            InvokeMessageReceived(message, out bool shouldEnqueue);
            if (shouldEnqueue)
            {
                // Retain is called only for messages that enter the queue.
                message.Retain();
                _receivedMessages.Enqueue(message);
                InvokeMessageEnqueued();
            }
        }

        public override int GetIdealMessageLength(TransmitMode mode)
        {
            return _idealMessageLength;
        }
    }
}
