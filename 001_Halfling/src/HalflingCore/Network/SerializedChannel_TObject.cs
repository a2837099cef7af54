using System;
using System.Collections.Generic;

using Halfling.Serialization.Binary;

namespace Halfling.Network
{
	/// <summary>
	/// A channel that can send and receive arbitrary classes.
	/// </summary>
	public partial class SerializedChannel<TObject> : IDisposable
	{
		// Occurs when a message has been received and is ready to be dequeued.
		public event EventHandler<DeserializedMessageReceivedEventArgs<TObject>> MessageReceived;

		// Occurs when a message has been added to the queue of received messages.
		public event EventHandler<EventArgs> MessageEnqueued;

		// Occurs when a message has been removed from the queue of received messages.
		public event EventHandler<EventArgs> MessageDequeued;

		// Occurs when the channel has been closed.
		public event EventHandler<EventArgs> Closed;


		// The number of received messages that have been queued.
		public int QueuedMessageCount { get { return _receivedMessages.Count; } }

		// True if the channel is open.
		public bool IsOpen { get { return !_closed; } }

		// Gets an enumerable of the connections being managed by this channel.
		public IEnumerable<Connection> Connections { get { return InputChannel.Connections; } }


		/// <summary>
		/// Creates a new SerializedChannel over the given input channel.
		/// </summary>
		public SerializedChannel(IChannel inputChannel, BinarySerializer serializer)
		{
			_receivedMessages = new Queue<DeserializedMessage<TObject>>();

			if (inputChannel == null)
				throw new ArgumentNullException(nameof(inputChannel));

			if (serializer == null)
				throw new ArgumentNullException(nameof(serializer));

			_serializer = serializer;

			InputChannel = inputChannel;
			InputChannel.MessageReceived += OnMessageReceived;
			InputChannel.Closed += OnInputChannelClosed;
		}

		void IDisposable.Dispose()
		{
			Close();
		}


		/// <summary>
		/// Closes the channel.
		/// </summary>
		public void Close()
		{
			if (!_closed)
			{
				InputChannel.MessageReceived -= OnMessageReceived;
				InputChannel.Closed -= OnInputChannelClosed;
				InputChannel = null;

				_closed = true;
				Closed?.Invoke(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Sends a message to all the other Messengers that are connected on the channel.
		/// </summary>
		public void SendMessage(
			TObject obj,
			TransmitMode mode = TransmitMode.Reliable,
			byte streamIndex = 0,
			Predicate<MessengerID> connectionFilter = null)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The SerializedChannel has been closed.");

			// Serialize the object into temporary memory, then feed it into the input channel
			var ms = MessageData.Alloc(0);
			var writer = ms.GetWriter(true);
			_serializer.Write(writer, obj, typeof(TObject), Halfling.Serialization.WriteFlags.None, null);

			InputChannel.SendMessage(ms, mode, streamIndex, connectionFilter);
			ms.Release();
		}

		/// <summary>
		/// Sends a message to the Messenger of the given connection. The connection must be active in this manager.
		/// </summary>
		public void SendMessageTo(
			TObject obj,
			Connection connection,
			TransmitMode mode = TransmitMode.Reliable,
			byte streamIndex = 0)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The SerializedChannel has been closed.");

			// Serialize the object into temporary memory, then feed it into the input channel
			var ms = MessageData.Alloc(0);
			var writer = ms.GetWriter(true);
			_serializer.Write(writer, obj, typeof(TObject), Halfling.Serialization.WriteFlags.None, null);

			InputChannel.SendMessageTo(ms, connection, mode, streamIndex);
			ms.Release();
		}


		/// <summary>
		/// Dequeues the next <see cref="DeserializedMessage"/> that has been enqueued by the manager. This does not immediately deserialize the next message; the message was deserialized when it was enqueued.
		/// </summary>
		public DeserializedMessage<TObject> DequeueMessage()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The SerializedChannel has been closed.");

			var msg = _receivedMessages.Dequeue();
			MessageDequeued?.Invoke(this, EventArgs.Empty);
			return msg;
		}




		// Called when a message data is received. Parses the message payload as an object.
		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			var obj = _serializer.Read<TObject>(e.Message.Data.GetReader(true), Halfling.Serialization.ReadFlags.None, null);
			var msg = DeserializedMessage<TObject>.Alloc(obj, e.Message.Data, e.Message.SenderID, e.Message.SenderIPEP, e.Message.SourceChannel, e.Message.Mode);

			bool enqueue;
			if (MessageReceived != null)
			{
				var args = new DeserializedMessageReceivedEventArgs<TObject>(msg, false);
				MessageReceived.Invoke(this, args);
				enqueue = args.Enqueue;
			}
			else
				enqueue = true;

			if (enqueue)
			{
				_receivedMessages.Enqueue(msg);
				MessageEnqueued?.Invoke(this, EventArgs.Empty);
			}
			else
				msg.Release();
		}

		private void OnInputChannelClosed(object sender, EventArgs e) => Close();
	}
}
