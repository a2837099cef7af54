#region Using Statements

using System;
using System.Collections.Generic;

#endregion

namespace Halfling.Network
{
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
}
