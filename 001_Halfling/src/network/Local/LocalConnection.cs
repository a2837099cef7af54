namespace Halfling.Network
{
	public abstract class LocalConnection : Connection
	{
		protected LocalConnection(MessengerID id, Messenger localMessenger) : base(id, localMessenger)
		{
		}
	}
}
