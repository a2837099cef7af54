using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Halfling.Network
{
	/// <summary>
	/// Splits an IChannel up to provide multiple SplittedChannel instances.
	/// </summary>
	public abstract class ChannelSplitter<TIdentifier> : IEnumerable<SplitChannel<TIdentifier>>, IDisposable
	{
		#region Events
		/// <summary>
		/// Raised when the channel splitter is closed.
		/// </summary>
		public event EventHandler<EventArgs> Closed;
		#endregion
		#region Properties
		/// <summary>
		/// Gets the number of open channels.
		/// </summary>
		public int ChannelCount
		{
			get { return _channels.Count; }
		}

		/// <summary>
		/// Gets the channel for a specific channel ID.
		/// </summary>
		/// <param name="id">The channel ID.</param>
		/// <returns>The channel.</returns>
		public SplitChannel<TIdentifier> this[TIdentifier id]
		{
			get
			{
				lock (_channels)
				{
					return _channels[id];
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to throw an exception when capturing a message that does not have an open channel.
		/// </summary>
		public bool ThrowIfChannelNotOpen { get; set; }

		/// <summary>
		/// Gets whether the object channel splitter is open.
		/// </summary>
		public bool IsOpen
		{
			get { return !_closed; }
		}
		#endregion
		#region Fields
		private readonly IChannel _baseChannel;
		private readonly Dictionary<TIdentifier, InternalSplitChannel> _channels = new Dictionary<TIdentifier, InternalSplitChannel>();
		private bool _closed = false;
		#endregion
		#region Constructors
		/// <summary>
		/// Creates a new ChannelSplitter to capture messages coming out of the specified IChannel.
		/// </summary>
		/// <param name="baseChannel">The IChannel to capture.</param>
		/// <param name="initialChannels">The number of empty channels to open up front. This can be 0.</param>
		protected ChannelSplitter(IChannel baseChannel, int initialChannels = 0)
		{
			if (baseChannel == null)
				throw new ArgumentNullException("baseChannel");

			ThrowIfChannelNotOpen = true;
			_baseChannel = baseChannel;
			_baseChannel.MessageReceived += OnMessageReceived;

			for (int i = 0; i < initialChannels; i++)
				OpenChannel();
		}
		#endregion
		#region Methods
		#region Public
		void IDisposable.Dispose()
		{
			Close();
		}

		/// <summary>
		/// Closes the object channel splitter and closes all SplitChannel instances associated with it.
		/// </summary>
		public void Close()
		{
			if (_closed)
				return;

			_baseChannel.MessageReceived -= OnMessageReceived;
			CloseAllChannels();
			_closed = true;

			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Opens a new object channel for outgoing messages.
		/// </summary>
		/// <returns>An object channel to send messages to other game objects.</returns>
		public SplitChannel<TIdentifier> OpenChannel()
		{
			lock (_channels)
				return OpenChannel(GetAvailableChannelID());
		}

		/// <summary>
		/// Opens a new channel for a specific channel ID. This channel ID must not already have an open channel.
		/// </summary>
		/// <param name="id">The channel ID to create a channel for.</param>
		/// <returns>An object channel to send messages to other game objects.</returns>
		public SplitChannel<TIdentifier> OpenChannel(TIdentifier id)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelSplitter is not open.");

			if (IsChannelOpen(id))
				throw new InvalidOperationException(string.Format("The SplitChannel {0} is already open.", id));

			// Open the internal split channel.
			InternalSplitChannel channel = new InternalSplitChannel(this, id);
			lock (_channels)
				_channels.Add(id, channel);
			return channel;
		}

		/// <summary>
		/// Closes a channel for a specific channel ID.
		/// </summary>
		/// <param name="id">The channel ID to close the channel for.</param>
		public void CloseChannel(TIdentifier id)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelSplitter is not open.");

			if (!IsChannelOpen(id))
				throw new InvalidOperationException(string.Format("The SplitChannel {0} is not open.", id));

			lock (_channels)
				_channels[id].Close();
		}

		/// <summary>
		/// Closes all object channels.
		/// </summary>
		public void CloseAllChannels()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelSplitter is not open.");

			lock (_channels)
				while (_channels.Count > 0)
					_channels.Values.First().Close();
		}

		/// <summary>
		/// Determines if a channel exists for the given channel ID.
		/// </summary>
		/// <param name="id">The channel ID to check.</param>
		/// <returns>True if a channel exists for the given channel ID.</returns>
		public bool IsChannelOpen(TIdentifier id)
		{
			lock (_channels)
				return _channels.ContainsKey(id);
		}

		public IEnumerator<SplitChannel<TIdentifier>> GetEnumerator()
		{
			return _channels.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets the next available channel ID.
		/// </summary>
		/// <returns>A unique channel ID.</returns>
		public TIdentifier GetAvailableChannelID()
		{
			// Avoid duplicates
			lock (_channels)
			{
				TIdentifier channelID;
				do {
					channelID = GetNextChannelID();
				} while (IsChannelOpen(channelID));

				return channelID;
			}
		}
		#endregion
		#region Protected
		/// <summary>
		/// Gets the next channel identifier.
		/// </summary>
		/// <returns>A new channel identifier.</returns>
		protected abstract TIdentifier GetNextChannelID();

		/// <summary>
		/// Writes the identifer to a byte stream to transmit with each message.
		/// </summary>
		/// <param name="writer">The stream to write the ID to.</param>
		/// <param name="id">The ID to write.</param>
		protected abstract void WriteIdentifier(BinaryWriter writer, TIdentifier id);

		/// <summary>
		/// Reads a channel identifier from a message part stream.
		/// </summary>
		/// <param name="reader">The stream to read the ID from.</param>
		/// <returns>The ID of the channel used to send this message part.</returns>
		protected abstract TIdentifier ReadIdentifier(BinaryReader reader);

		/// <summary>
		/// Gets the byte size of each identifier.
		/// </summary>
		/// <returns>The byte size of each channel identifier.</returns>
		protected abstract int GetIdentifierSize();
		#endregion
		#region Private
		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			MemoryStream stream = e.Message.Data.GetStream(true);
			BinaryReader reader = e.Message.Data.GetReader(false);
			TIdentifier channelID = ReadIdentifier(reader);
			InternalSplitChannel channel;
			if (_channels.TryGetValue(channelID, out channel))
			{
				MessageData userData = MessageData.GetRecycled(stream, (int)(stream.Length - stream.Position));
				Message message = Message.GetRecycled(userData, e.Message.ConnectionID, e.Message.SenderIPEP, e.Message.SenderID, e.Message.SourceChannel, e.Message.Mode);
				userData.Release();
				channel.ReceiveMessage(message);
				message.Release();
			}
			else if (ThrowIfChannelNotOpen)
				throw new RoutingException<TIdentifier>(channelID);
		}
		#endregion
		#endregion
		#region Classes
		#region InternalSplitChannel
		private class InternalSplitChannel : SplitChannel<TIdentifier>
		{
			#region Fields
			private readonly Queue<Message> _receivedMessages = new Queue<Message>();
			private readonly ChannelSplitter<TIdentifier> _splitter;
			#endregion
			#region Properties
			public override int QueuedMessageCount
			{
				get { return _receivedMessages.Count; }
			}

			public override bool IsOpen
			{
				get
				{
					lock (_splitter._channels)
						return _splitter.IsChannelOpen(UniqueID) && _splitter[UniqueID] == this;
				}
			}

			public override IEnumerable<Connection> Connections
			{
				get { return _splitter._baseChannel.Connections; }
			}
			#endregion
			#region Constructors
			public InternalSplitChannel(ChannelSplitter<TIdentifier> splitter, TIdentifier id)
				: base(id)
			{
				_splitter = splitter;
			}
			#endregion
			#region Methods
			#region Public
			public override void Close()
			{
				lock (_splitter._channels)
				{
					if (IsOpen)
					{
						// Remove the channel from the splitter
						_splitter._channels.Remove(UniqueID);
						InvokeClosed();
					}
				}
			}

			public override void SendMessage(MessageData data, TransmitMode mode, Predicate<ConnectionID> connectionFilter = null)
			{
				if (!IsOpen)
					throw new ObjectDisposedException(GetType().Name, "The SplitChannel is closed.");

				if (data == null)
					throw new ArgumentNullException("data");

				using (MessageData baseData = GetBaseChannelData(data))
					_splitter._baseChannel.SendMessage(baseData, mode, connectionFilter);
			}

			public override void SendMessageTo(MessageData data, TransmitMode mode, Connection connection)
			{
				if (!IsOpen)
					throw new ObjectDisposedException(GetType().Name, "The SplitChannel is closed.");

				if (data == null)
					throw new ArgumentNullException("data");

				using (MessageData baseData = GetBaseChannelData(data))
					_splitter._baseChannel.SendMessageTo(baseData, mode, connection);
			}

			public override Message DequeueMessage()
			{
				if (!IsOpen)
					throw new ObjectDisposedException(GetType().Name, "The SplitChannel is closed.");

				if (_receivedMessages.Count == 0)
					throw new InvalidOperationException("There are no queued messages to receive.");

				Message result = _receivedMessages.Dequeue();
				InvokeMessageDequeued();
				return result;
			}

			public void ReceiveMessage(Message message)
			{
				bool enqueue;
				InvokeMessageReceived(message, out enqueue);
				if (enqueue)
				{
					message.Retain();
					_receivedMessages.Enqueue(message);
					InvokeMessageEnqueued();
				}
			}

			public override int GetIdealMessageLength(TransmitMode mode)
			{
				return _splitter._baseChannel.GetIdealMessageLength(mode) - _splitter.GetIdentifierSize();
			}
			#endregion
			#region Protected
			#endregion
			#region Private
			private MessageData GetBaseChannelData(MessageData userData)
			{
				MemoryStream userDataStream = userData.GetStream(true);

				MessageData baseData = MessageData.GetRecycled(0);
				BinaryWriter writer = baseData.GetWriter(true);
				_splitter.WriteIdentifier(writer, UniqueID);

				writer.Write(userDataStream.GetBuffer(), 0, (int)userDataStream.Length);

				return baseData;
			}
			#endregion
			#endregion
		}
		#endregion
		#endregion
	}
}
