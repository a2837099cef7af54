/*
 * Abstract base for connections that only passes the target ID and owning messenger on to
 * Connection.
 */
namespace Halfling.Network
{
	public abstract partial class LocalConnection : Connection
	{
		protected LocalConnection(MessengerID id, Messenger localMessenger) : base(id, localMessenger)
		{
		}
	}
}
