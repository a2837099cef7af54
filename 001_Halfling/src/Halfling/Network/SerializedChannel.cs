using Halfling.Serialization;
using Halfling.Serialization.Binary;
using System;
using System.Collections.Generic;

namespace Halfling.Network
{
    /// <summary>
    /// Represents a single channel used to communicate with a connection, that automatically (de)serializes
    /// sent/received objects.
    /// </summary>
    /// <typeparam name="TObject">Type of object that is serialized and deserialized.</typeparam>
    public partial class SerializedChannel<TObject> : IDisposable
        where TObject : new()
    {
        #region Public Members

        /// <summary>
        /// Called when a message has arrived.
        /// </summary>
        public event EventHandler<DeserializedMessageReceivedEventArgs<TObject>> MessageReceived;

        /// <summary>
        /// Called when a message has been enqueued.
        /// </summary>
        public event EventHandler<EventArgs> MessageEnqueued;
        /// <summary>
        /// Called when a message has been successfully dequeued.
        /// </summary>
        public event EventHandler<EventArgs> MessageDequeued;
        /// <summary>
        /// Called when the channel has been closed.
        /// </summary>
        public event EventHandler<EventArgs> Closed;

        /// <summary>
        /// Gets the number of received messages that have been queued.
        /// </summary>
        public int QueuedMessageCount
        {
            get { return _receivedMessages.Count; }
        }

        /// <summary>
        /// Gets whether the channel is still open.
        /// </summary>
        public bool IsOpen
        {
            get { return !_closed; }
        }

        public IEnumerable<Connection> Connections
        {
            get { return InputChannel.Connections; }
        }

        /// <summary>
        /// Gets the channel that the serialized messages are sent through and received from.
        /// </summary>
        public IChannel InputChannel
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the SerializedChannel class.
        /// </summary>
        /// <param name="inputChannel">The channel that messages will be sent to.</param>
        /// <param name="serializer">The Serializer that will be used to encode and decode the messages.</param>
        public SerializedChannel(IChannel inputChannel, BinarySerializer serializer)
        {
            if (inputChannel == null)
                throw new ArgumentNullException("inputChannel");
            if (serializer == null)
                throw new ArgumentNullException("serializer");

            _serializer = serializer;
            _receivedMessages = new Queue<DeserializedMessage<TObject>>();

            InputChannel = inputChannel;
            InputChannel.MessageReceived += OnMessageReceived;
            InputChannel.Closed += OnInputChannelClosed;
        }

        /// <summary>
        /// Closes the SerializedChannel.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }

        /// <summary>
        /// Closes the SerializedChannel.
        /// </summary>
        public void Close()
        {
            if (!_closed)
            {
                InputChannel.MessageReceived -= OnMessageReceived;
                InputChannel.Closed -= OnInputChannelClosed;
                InputChannel = null;
                _closed = true;

                if (Closed != null)
                    Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends a message with an object to all Messengers which are currently connected to the related Messenger.
        /// </summary>
        /// <param name="obj">Object to send.</param>
        /// <param name="mode">Mode to use to transmit the message.</param>
        /// <param name="streamIndex">The stream index that this message will be transmited on.</param>
        /// <param name="connectionFilter">Optional Predicate to determine to which connections to send this data. Null is default, meaning no filtering.</param>
        public void SendMessage(TObject obj, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0,
            Predicate<MessengerID> connectionFilter = null)
        {
            if (_closed)
                throw new ObjectDisposedException(GetType().Name, "The SerializedChannel has been closed.");

            var message = MessageData.Alloc();

            _serializer.Write(message.GetWriter(), obj, typeof(TObject), WriteFlags.None);
            InputChannel.SendMessage(message, mode, streamIndex, connectionFilter);

            message.Release();
        }

        /// <summary>
        /// Sends a message with an object to a particular Messenger.
        /// </summary>
        /// <param name="obj">Object to send.</param>
        /// <param name="connection">Connection to which to send the message.</param>
        /// <param name="mode">Mode to use to transmit the message.</param>
        /// <param name="streamIndex">The stream index that this message will be transmited on.</param>
        public void SendMessageTo(TObject obj, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
        {
            if (_closed)
                throw new ObjectDisposedException(GetType().Name, "The SerializedChannel has been closed.");

            var message = MessageData.Alloc();

            _serializer.Write(message.GetWriter(), obj, typeof(TObject), WriteFlags.None);
            InputChannel.SendMessageTo(message, connection, mode, streamIndex);

            message.Release();
        }

        /// <summary>
        /// Retrieves the next deserialized message that is in the SerializedChannel.
        /// </summary>
        /// <returns>The next waiting deserialized object.</returns>
        public DeserializedMessage<TObject> DequeueMessage()
        {
            if (_closed)
                throw new ObjectDisposedException(GetType().Name, "The SerializedChannel has been closed.");

            var deserializedData = _receivedMessages.Dequeue();

            if (MessageDequeued != null)
                MessageDequeued(this, EventArgs.Empty);

            return deserializedData;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when a message has arrived.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="e">Arguments associated with the message.</param>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var deserializedObj = _serializer.Read<TObject>(e.Message.Data.GetReader(), ReadFlags.None);
            var deserializedMessage = DeserializedMessage<TObject>.Alloc(deserializedObj, e.Message.Data, e.Message.SenderID,
                                                                         e.Message.SenderIPEP, e.Message.SourceChannel, e.Message.Mode);
            var enqueueMessage = true;

            if (MessageReceived != null)
            {
                var args = new DeserializedMessageReceivedEventArgs<TObject>(deserializedMessage, false);
                MessageReceived(this, args);

                enqueueMessage = args.Enqueue;
            }

            if (enqueueMessage)
            {
                _receivedMessages.Enqueue(deserializedMessage);

                if (MessageEnqueued != null)
                    MessageEnqueued(this, EventArgs.Empty);
            }
            else
                deserializedMessage.Release();
        }

        /// <summary>
        /// Closes this object when the input channel is closed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="e">Arguments associated with the channel's closing.</param>
        private void OnInputChannelClosed(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Queue of received messages that have yet to be dequeued.
        /// </summary>
        private Queue<DeserializedMessage<TObject>> _receivedMessages;

        /// <summary>
        /// Whether or not this SerializedChannel has been closed.
        /// </summary>
        private bool _closed = false;

        /// <summary>
        /// Serializer that will be used to encode and decode messages.
        /// </summary>
        private BinarySerializer _serializer = null;

        #endregion
    }
}
