using System;

namespace Halfling.Network
{
	/// <summary>Called by a DelegateChannel to send a message to the connections that pass the filter.</summary>
	public delegate void SendMessageCallback(MessageData data, TransmitMode mode, byte streamIndex, Predicate<MessengerID> connectionFilter);

	/// <summary>Called by a DelegateChannel to send a message to one connection.</summary>
	public delegate void SendMessageToCallback(MessageData data, Connection connection, TransmitMode mode, byte streamIndex);

	// State of DelegateChannel, whose members are in DelegateChannel.cs.
	public partial class DelegateChannel
	{
		private bool _closed;
	}
}
