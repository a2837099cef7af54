#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelStream: its buffers, counters and constructor.
	/// </summary>
	public partial class ChannelStream
	{
		#region Variables
		readonly IChannel _channel;
		readonly bool _leaveOpen;
		readonly int _idealMessageLength;
		readonly MemoryStream _outBuf = new MemoryStream();
		readonly MemoryStream _inBuf = new MemoryStream();
		int _totalBytesSent;
		int _totalBytesSentConfirmed;
		int _totalBytesReceived;
		bool _disposed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of stream bytes sent.
		/// </summary>
		public int BytesSent { get; private set; }

		/// <summary>
		/// Gets the number of stream bytes that the other end confirmed it received.
		/// </summary>
		public int BytesSentConfirmed { get; private set; }

		/// <summary>
		/// Gets the number of stream bytes received.
		/// </summary>
		public int BytesReceived { get; private set; }

		/// <summary>
		/// Gets or sets how many sent bytes may be unconfirmed before sending waits.
		/// </summary>
		public int MaxTransitingBytes { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a stream over the given channel.
		/// </summary>
		/// <param name="channel">The channel to send and receive the stream's bytes through.</param>
		/// <param name="leaveOpen">Whether the channel stays open when the stream is disposed.</param>
		public ChannelStream(IChannel channel, bool leaveOpen = false)
		{
			if (channel == null) throw new ArgumentNullException(nameof(channel));

			MaxTransitingBytes = 10 * 1024;
			_channel = channel;
			_leaveOpen = leaveOpen;
			_channel.MessageReceived += OnMessageReceived;
			_idealMessageLength = _channel.GetIdealMessageLength(TransmitMode.Reliable) - sizeof(int) - sizeof(int);
		}
		#endregion
	}

	/// <summary>
	/// The rest of ObjectID: its parts.
	/// </summary>
	public partial struct ObjectID : IEquatable<ObjectID>, IComparable<ObjectID>
	{
		/// <summary>
		/// The ObjectID that identifies no object.
		/// </summary>
		public static readonly ObjectID None;

		/// <summary>
		/// Gets the ID of the Messenger that owns the object.
		/// </summary>
		public MessengerID OwnerID { get; private set; }

		/// <summary>
		/// Gets the index of the object among its owner's objects.
		/// </summary>
		public int ObjectIndex { get; private set; }
	}

	/// <summary>
	/// The rest of ChannelObjectIDSplitter: its state and constructor.
	/// </summary>
	public partial class ChannelObjectIDSplitter
	{
		#region Variables
		readonly IChannel _baseChannel;
		readonly AliasManager<ObjectID> _aliases;
		readonly Dictionary<ObjectID, InternalSplitObjectChannel> _channels = new Dictionary<ObjectID, InternalSplitObjectChannel>();
		readonly Dictionary<MessengerID, int> _nextObjectIndices = new Dictionary<MessengerID, int>();
		bool _closed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets whether a message for a channel that is not open throws a RoutingException (else it is dropped).
		/// </summary>
		public bool ThrowIfChannelNotOpen { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a splitter that routes the messages of the given channel by the ObjectID at their front.
		/// </summary>
		/// <param name="baseChannel">The channel to split.</param>
		/// <param name="aliasSize">The size of the short aliases sent in place of full ObjectIDs (None: send full IDs).</param>
		public ChannelObjectIDSplitter(IChannel baseChannel, AliasSize aliasSize = AliasSize.None)
		{
			if (baseChannel == null) throw new ArgumentNullException(nameof(baseChannel));

			ThrowIfChannelNotOpen = true;
			_baseChannel = baseChannel;
			_baseChannel.MessageReceived += OnMessageReceived;
			_aliases = AliasManager<ObjectID>.Create(aliasSize, WriteObjectID, ReadObjectID);
		}
		#endregion

		private partial class InternalSplitObjectChannel
		{
			readonly Queue<Message> _receivedMessages;
			readonly ChannelObjectIDSplitter _splitter;
		}
	}

	/// <summary>
	/// The rest of Message: what it carries and where it came from.
	/// </summary>
	public partial class Message
	{
		/// <summary>
		/// Gets the message's payload.
		/// </summary>
		public MessageData Data { get; protected set; }

		/// <summary>
		/// Gets the ID of the sending Messenger, if known.
		/// </summary>
		public MessengerID? SenderID { get; protected set; }

		/// <summary>
		/// Gets the IP end point of the sender, if it came over a network.
		/// </summary>
		public IPEndPoint SenderIPEP { get; protected set; }

		/// <summary>
		/// Gets the channel the message was received on, if set.
		/// </summary>
		public IChannel SourceChannel { get; protected set; }

		/// <summary>
		/// Gets the mode the message was sent with.
		/// </summary>
		public TransmitMode Mode { get; protected set; }

		/// <summary>
		/// Gets the stream the message was sent on.
		/// </summary>
		public byte StreamIndex { get; protected set; }
	}

	/// <summary>
	/// The rest of DeserializedMessage: the object read from the payload.
	/// </summary>
	public partial class DeserializedMessage<TObject>
	{
		/// <summary>
		/// Gets the object that the payload was deserialized into.
		/// </summary>
		public TObject Object { get; protected set; }
	}
}
