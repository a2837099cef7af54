/*
 * Declares as abstract every IChannel operation that a concrete channel must implement itself:
 * queue size, open state, connections, closing, sending, dequeuing and ideal message length.
 */
#region Using Statements

using System;
using System.Collections.Generic;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelBase: the IChannel members that each channel supplies.
	/// </summary>
	public abstract partial class ChannelBase : IChannel
	{
		public abstract int QueuedMessageCount { get; }

		public abstract bool IsOpen { get; }

		public abstract IEnumerable<Connection> Connections { get; }

		public abstract void Close();

		/// <summary>
		/// The defaults are the same as IChannel's: Reliable mode, stream 0 and no connection
		/// filter.
		/// </summary>
		public abstract void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null);

		public abstract void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0);

		public abstract Message DequeueMessage();

		public abstract int GetIdealMessageLength(TransmitMode mode);
	}
}
