/*
 * Exception raised when a message names a sub-channel that does not exist; it keeps the requested
 * identifier.
 */
using System;

namespace Halfling.Network
{
	public partial class RoutingException<TIdentifier> : Exception
	{
		public RoutingException(TIdentifier channelID) : base(string.Format("Could not route message to sub-Channel {0} because that channel does not exist.", channelID))
		{
			ChannelID = channelID;
		}
	}
}
