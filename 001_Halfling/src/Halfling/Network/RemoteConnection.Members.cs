#region Using Statements

using System.Net;
using Halfling.Timing;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of RemoteConnection: the remote end point and traffic figures.
	/// </summary>
	public abstract partial class RemoteConnection
	{
		#region Properties
		/// <summary>
		/// Gets the IP end point of the remote Messenger.
		/// </summary>
		public IPEndPoint TargetEndPoint { get; private set; }

		/// <summary>
		/// Gets the NetworkMessenger that owns this connection.
		/// </summary>
		public new NetworkMessenger LocalMessenger { get; private set; }

		/// <summary>
		/// Gets the average round trip time of pings, or NaN before the first ping returned.
		/// </summary>
		public abstract Time Latency { get; }

		public abstract long CurrentBytesSentPerSecond { get; }
		public abstract long CurrentBytesReceivedPerSecond { get; }
		public abstract long AverageBytesSentPerSecond { get; }
		public abstract long AverageBytesReceivedPerSecond { get; }
		public abstract long TotalBytesSent { get; }
		public abstract long TotalBytesReceived { get; }
		public abstract float CurrentUnreliableMessageLossRate { get; }
		public abstract float AverageUnreliableMessageLossRate { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Closes this connection, sending the given message (may be null) to the remote Messenger.
		/// </summary>
		public abstract void Close(MessageData message);
		#endregion
	}
}
