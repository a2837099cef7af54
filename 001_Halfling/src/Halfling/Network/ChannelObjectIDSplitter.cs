using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;

namespace Halfling.Network
{
	/// <summary>
	/// Splits a IChannel up to provide multiple SplitObjectChannel instances by ObjectID so unique game objects can operate on their own channel.
	/// </summary>
	public class ChannelObjectIDSplitter : IEnumerable<SplitChannel<ObjectID>>, IDisposable
	{
		#region Fields
		private readonly IChannel _baseChannel;
		private readonly AliasManager<ObjectID> _aliases;
		private readonly Dictionary<ObjectID, InternalSplitObjectChannel> _channels = new Dictionary<ObjectID, InternalSplitObjectChannel>();
		private readonly Dictionary<int, int> _nextObjectIndices = new Dictionary<int, int>();
		private bool _closed = false;
		#endregion
		#region Events
		/// <summary>
		/// Raised when the object channel splitter is closed.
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
		/// Gets the channel for a specific object ID.
		/// </summary>
		/// <param name="objectID">The object ID.</param>
		/// <returns>The object's channel.</returns>
		public SplitChannel<ObjectID> this[ObjectID objectID]
		{
			get
			{
				lock (_channels)
				{
					return _channels[objectID];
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
		#region Constructors
		/// <summary>
		/// Creates a new ChannelObjectIDSplitter to capture messages coming out of the specified IChannel.
		/// </summary>
		/// <param name="baseChannel">The IChannel to capture.</param>
		/// <param name="aliasSize">The size of object ID aliases to compress object ID information to send over the IChannel.</param>
		public ChannelObjectIDSplitter(IChannel baseChannel, AliasSize aliasSize = AliasSize.None)
		{
			if (baseChannel == null)
				throw new ArgumentNullException("baseChannel");

			ThrowIfChannelNotOpen = true;
			_baseChannel = baseChannel;
			_baseChannel.MessageReceived += OnMessageReceived;
			_aliases = AliasManager<ObjectID>.Create(aliasSize, WriteObjectID, ReadObjectID);
		}
		#endregion
		#region Methods
		#region Public
		void IDisposable.Dispose()
		{
			Close();
		}

		/// <summary>
		/// Closes the object channel splitter and closes all SplitObjectChannel instances associated with it.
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
		public SplitChannel<ObjectID> OpenChannel(int ownerID)
		{
			lock (_channels)
			{
				int objectIndex = GetAvailableObjectIndex(ownerID);
				return OpenChannel(ownerID, objectIndex);
			}
		}

		/// <summary>
		/// Opens a new object channel for a specific object ID. This object ID must not already have an open channel.
		/// </summary>
		/// <param name="objectID">The unique ID to create a channel for.</param>
		/// <returns>An object channel to send messages to other game objects.</returns>
		public SplitChannel<ObjectID> OpenChannel(ObjectID objectID)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");

			if (IsChannelOpen(objectID))
				throw new InvalidOperationException(string.Format("The SplitObjectChannel {0} is already open.", objectID));

			// Open the internal split channel.
			InternalSplitObjectChannel channel = new InternalSplitObjectChannel(this, objectID);
			lock (_channels)
				_channels.Add(objectID, channel);
			return channel;
		}

		/// <summary>
		/// Opens a new object channel.
		/// </summary>
		/// <param name="ownerID">The unique owner ID to create a channel for.</param>
		/// <param name="objectIndex">The index of the object to create a channel for.</param>
		/// <returns>An object channel to send messages to other game objects.</returns>
		public SplitChannel<ObjectID> OpenChannel(int ownerID, int objectIndex)
		{
			return OpenChannel(new ObjectID(ownerID, objectIndex));
		}

		/// <summary>
		/// Closes a channel for a specific object.
		/// </summary>
		/// <param name="objectID">The unique ID to close the channel for.</param>
		public void CloseChannel(ObjectID objectID)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");

			if (!IsChannelOpen(objectID))
				throw new InvalidOperationException(string.Format("The SplitObjectChannel {0} is not open.", objectID));

			lock (_channels)
				_channels[objectID].Close();
		}

		/// <summary>
		/// Closes all object channels.
		/// </summary>
		public void CloseAllChannels()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");

			lock (_channels)
				while (_channels.Count > 0)
					_channels.Values.First().Close();
		}

		/// <summary>
		/// Determines if a object channels exists for the given object ID.
		/// </summary>
		/// <param name="objectID">The object ID to check.</param>
		/// <returns>True if an object channel exists for the given object ID.</returns>
		public bool IsChannelOpen(ObjectID objectID)
		{
			lock (_channels)
				return _channels.ContainsKey(objectID);
		}

		/// <summary>
		/// Determines if a object channels exists for the given object ID.
		/// </summary>
		/// <param name="ownerID">The owner ID of the object to check.</param>
		/// <param name="objectIndex">The index of the object to check.</param>
		/// <returns>True if an object channel exists for the given object ID.</returns>
		public bool IsChannelOpen(int ownerID, int objectIndex)
		{
			return IsChannelOpen(new ObjectID(ownerID, objectIndex));
		}

		public IEnumerator<SplitChannel<ObjectID>> GetEnumerator()
		{
			return _channels.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int GetAvailableObjectIndex(int ownerID)
		{
			lock (_channels)
			{
				int index;
				if (!_nextObjectIndices.TryGetValue(ownerID, out index))
					index = int.MinValue;

				while (IsChannelOpen(ownerID, index))
					index++;

				int result = index++;
				_nextObjectIndices[ownerID] = index;

				return result;
			}
		}
		#endregion
		#region Protected
		#endregion
		#region Private
		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			MemoryStream stream = e.Message.Data.GetStream(true);
			BinaryReader reader = e.Message.Data.GetReader(false);
			ObjectID objectID = _aliases.Read(reader, e.Message.ConnectionID.Value);
			InternalSplitObjectChannel channel;
			bool found;
			lock (_channels)
				found = _channels.TryGetValue(objectID, out channel);
			if (found)
			{
				MessageData userData = MessageData.GetRecycled(stream, (int)(stream.Length - stream.Position));
				Message message = Message.GetRecycled(userData, e.Message.ConnectionID, e.Message.SenderIPEP, e.Message.SenderID, e.Message.SourceChannel, e.Message.Mode);
				userData.Release();
				channel.ReceiveMessage(message);
				message.Release();
			}
			else if (ThrowIfChannelNotOpen)
				throw new RoutingException<ObjectID>(objectID);
		}

		private static ObjectID ReadObjectID(BinaryReader reader)
		{
			int ownerID = reader.ReadInt32();
			int objectIndex = reader.ReadInt32();
			return new ObjectID(ownerID, objectIndex);
		}

		private static void WriteObjectID(BinaryWriter writer, ObjectID objectID)
		{
			writer.Write(objectID.OwnerID);
			writer.Write(objectID.ObjectIndex);
		}
		#endregion
		#endregion
		#region Classes
		#region InternalSplitChannel
		private class InternalSplitObjectChannel : SplitChannel<ObjectID>
		{
			#region Fields
			private readonly ChannelObjectIDSplitter _splitter;
			private readonly Queue<Message> _receivedMessages = new Queue<Message>();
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
			public InternalSplitObjectChannel(ChannelObjectIDSplitter splitter, ObjectID objectID)
				: base(objectID)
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
					throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");

				if (data == null)
					throw new ArgumentNullException("data");

				foreach (Connection connection in _splitter._baseChannel.Connections.Where(c => connectionFilter == null || connectionFilter(c.UniqueID)))
					SendMessageTo(data, mode, connection);
			}

			public override void SendMessageTo(MessageData data, TransmitMode mode, Connection connection)
			{
				if (!IsOpen)
					throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");

				if (data == null)
					throw new ArgumentNullException("data");

				if (connection == null)
					throw new ArgumentNullException("connection");

				using (MessageData baseData = GetBaseChannelData(data, connection.UniqueID, ref mode))
					_splitter._baseChannel.SendMessageTo(baseData, mode, connection);
			}

			public override Message DequeueMessage()
			{
				if (!IsOpen)
					throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");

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
				if (_splitter._aliases.AliasByteLength == 0)
				{
					int testLength = _splitter._baseChannel.GetIdealMessageLength(mode);

					return testLength - 8;
				}

				return _splitter._baseChannel.GetIdealMessageLength(mode) - _splitter._aliases.AliasByteLength;
			}
			#endregion
			#region Protected
			#endregion
			#region Private
			private MessageData GetBaseChannelData(MessageData userData, ConnectionID connectionID, ref TransmitMode mode)
			{
				MemoryStream userDataStream = userData.GetStream(true);

				MessageData baseData = MessageData.GetRecycled(0);
				BinaryWriter writer = baseData.GetWriter(true);
				lock (_splitter._aliases)
					_splitter._aliases.Write(writer, UniqueID, connectionID, ref mode);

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
