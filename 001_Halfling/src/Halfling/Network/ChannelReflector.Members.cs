namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelReflector: the wrapped channel and its switches.
	/// </summary>
	public partial class ChannelReflector
	{
		#region Variables
		readonly IChannel _baseChannel;
		bool _closed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets whether received messages are also raised on this channel.
		/// </summary>
		public bool ReceiveLocally { get; set; }

		/// <summary>
		/// Gets or sets whether received messages are sent on to every connection except their sender.
		/// </summary>
		public bool EnableReflecting { get; set; }
		#endregion
	}
}
