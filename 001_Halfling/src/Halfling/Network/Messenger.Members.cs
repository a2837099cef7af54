namespace Halfling.Network
{
	/// <summary>
	/// The rest of Messenger: its identity and its multicaster.
	/// </summary>
	public partial class Messenger
	{
		/// <summary>
		/// Gets the randomly generated ID that identifies this Messenger to others.
		/// </summary>
		public MessengerID UniqueID { get; private set; }

		/// <summary>
		/// Gets the channel that sends to and receives from all of this Messenger's connections.
		/// </summary>
		public ChannelMulticaster Multicaster { get; private set; }
	}
}
