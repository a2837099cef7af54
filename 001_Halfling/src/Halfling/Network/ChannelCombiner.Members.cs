#region Using Statements

using System;
using System.Collections.Generic;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelCombiner: its state.
	/// </summary>
	public partial class ChannelCombiner
	{
		#region Variables
		readonly List<IChannel> _channels;
		bool _closed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of messages queued in all the combined channels.
		/// </summary>
		public int QueuedMessageCount { get; private set; }

		/// <summary>
		/// Gets or sets whether each received message is sent on to all the other combined channels.
		/// </summary>
		public bool AutoForward { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a combiner over the local connections a Messenger has now. It is made while the Messenger itself is
		/// being constructed, so it must not enumerate the Messenger (a subclass's connections do not exist yet);
		/// connections opened later are added by the owner (ChannelMulticaster) as they open.
		/// </summary>
		internal ChannelCombiner(Messenger messenger)
			: this()
		{
			if (messenger == null) throw new ArgumentNullException(nameof(messenger));

			foreach (var connection in messenger.LocalConnections)
			{
				Add(connection);
			}
		}
		#endregion
	}
}
