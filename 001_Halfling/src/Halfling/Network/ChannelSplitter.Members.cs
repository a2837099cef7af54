#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelSplitter: its state, its constructor and the identifier format that subclasses supply.
	/// </summary>
	public abstract partial class ChannelSplitter<TIdentifier>
	{
		#region Variables
		readonly IChannel _baseChannel;
		readonly Dictionary<TIdentifier, InternalSplitChannel> _channels = new Dictionary<TIdentifier, InternalSplitChannel>();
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
		/// Creates a new ChannelSplitter that splits the messages of the given channel by a leading identifier.
		/// </summary>
		/// <param name="baseChannel">The channel to split.</param>
		/// <param name="initialChannels">The number of channels to open up front (can be 0).</param>
		protected ChannelSplitter(IChannel baseChannel, int initialChannels = 0)
		{
			if (baseChannel == null) throw new ArgumentNullException(nameof(baseChannel));

			ThrowIfChannelNotOpen = true;
			_baseChannel = baseChannel;
			_baseChannel.MessageReceived += OnMessageReceived;
			_baseChannel.Closed += OnBaseChannelClosed;

			for (int i = 0; i < initialChannels; i++)
			{
				OpenChannel();
			}
		}
		#endregion

		#region Abstract
		/// <summary>
		/// Gets the next candidate identifier for a new channel.
		/// </summary>
		protected abstract TIdentifier GetNextChannelID();

		/// <summary>
		/// Reads the identifier at the front of a received message.
		/// </summary>
		protected abstract TIdentifier ReadIdentifier(BinaryReader reader, Message msg);

		/// <summary>
		/// Writes the identifier at the front of an outgoing message (may change the stream index).
		/// </summary>
		protected abstract void WriteIdentifier(BinaryWriter writer, TIdentifier id, ref byte streamIndex);

		/// <summary>
		/// Gets the number of bytes that WriteIdentifier writes.
		/// </summary>
		protected abstract int GetIdentifierSize();
		#endregion

		private partial class InternalSplitChannel
		{
			readonly Queue<Message> _receivedMessages;
			readonly ChannelSplitter<TIdentifier> _splitter;
		}
	}

	public partial class ChannelSplitter8
	{
		byte _nextChannelID;
	}

	public partial class ChannelSplitter16
	{
		short _nextChannelID;
	}

	public partial class ChannelSplitter32
	{
		int _nextChannelID;
	}
}
