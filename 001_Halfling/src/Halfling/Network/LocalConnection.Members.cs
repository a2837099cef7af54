namespace Halfling.Network
{
	/// <summary>
	/// The rest of LocalConnection: the Messenger on the other end.
	/// </summary>
	public abstract partial class LocalConnection
	{
		/// <summary>
		/// Gets the Messenger at the other end of this connection.
		/// </summary>
		public abstract Messenger TargetMessenger { get; }
	}
}
