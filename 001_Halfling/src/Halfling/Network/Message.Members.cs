#region Using Statements

using System.Net;

#endregion

namespace Halfling.Network
{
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
}
