using System;

namespace Halfling.Network.Rpc
{
	/// <summary>
	/// A static class containing some helper methods for working with Rpc.
	/// </summary>
	public static class RpcTools
	{
		/// <summary>
		/// Returns true if an RPC can be called locally with the specified accessibility and manager.
		/// </summary>
		public static bool IsLocallyCallable(RpcAccessibility accessibility, RpcManager manager)
		{
			if (manager == null)
				throw new ArgumentNullException(nameof(manager));

			return ((accessibility & RpcAccessibility.Server) != 0 && manager.IsServer) ||
				((accessibility & RpcAccessibility.Clients) != 0 && !manager.IsServer) ||
				((accessibility & RpcAccessibility.Owner) != 0 && manager.IsOwner) ||
				((accessibility & RpcAccessibility.Slaves) != 0 && !manager.IsOwner);
		}

		/// <summary>
		/// Returns true if an RPC can be called by an incoming message.
		/// </summary>
		public static bool IsCallableBy(MessengerID senderID, RpcAccessibility accessibility, RpcManager manager)
		{
			if (manager == null)
				throw new ArgumentNullException(nameof(manager));

			if (manager.IsServer)
			{
				return (accessibility & RpcAccessibility.Server) != 0 && senderID == manager.Messenger.UniqueID ||
					(accessibility & RpcAccessibility.Clients) != 0 && senderID != manager.Messenger.UniqueID ||
					(accessibility & RpcAccessibility.Owner) != 0 && senderID == (manager.OwnerID ?? manager.Messenger.UniqueID) ||
					(accessibility & RpcAccessibility.Slaves) != 0 && senderID != (manager.OwnerID ?? manager.Messenger.UniqueID);
			}
			else
			{
				return (accessibility & RpcAccessibility.Server) != 0 && senderID != manager.Messenger.UniqueID ||
					(accessibility & RpcAccessibility.Clients) != 0 && (manager.OwnerID == null || (senderID != manager.Messenger.UniqueID && senderID != manager.OwnerID)) ||
					(accessibility & RpcAccessibility.Owner) != 0 && (senderID != manager.Messenger.UniqueID && (manager.OwnerID == null || senderID == manager.OwnerID)) ||
					(accessibility & RpcAccessibility.Slaves) != 0 && (senderID != manager.Messenger.UniqueID && senderID != manager.OwnerID);
			}
		}
	}
}
