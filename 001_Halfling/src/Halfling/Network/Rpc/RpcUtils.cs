/*
 * Decides from RpcAccessibility flags and an RpcManager's role whether an RPC may run.
 * IsLocallyCallable checks the local peer's own right to invoke it, and IsCallableBy checks a
 * sender's right by comparing the sender's ID with the local messenger and the owner. Each flag is
 * tested on its own, so any one satisfied flag allows the call.
 */
using System;
using System.Reflection.Emit;

namespace Halfling.Network.Rpc
{
    public static class RpcTools
    {
        /// <summary>
        /// On a server, the Server flag, Owner with IsOwner true, or Slaves with IsOwner false
        /// grants it; on a client the Clients flag stands in for Server. Example: Owner alone on a
        /// server with IsOwner false returns false.
        /// </summary>
        public static bool IsLocallyCallable(RpcAccessibility accessibility, RpcManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));

            if (manager.IsServer)
            {
                if ((accessibility & RpcAccessibility.Server) != 0
                    || ((accessibility & RpcAccessibility.Owner) != 0 && manager.IsOwner)
                    || ((accessibility & RpcAccessibility.Slaves) != 0 && !manager.IsOwner))
                {
                    return true;
                }
            }
            else
            {
                if ((accessibility & RpcAccessibility.Clients) != 0
                    || ((accessibility & RpcAccessibility.Owner) != 0 && manager.IsOwner)
                    || ((accessibility & RpcAccessibility.Slaves) != 0 && !manager.IsOwner))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool IsCallableBy(MessengerID senderID, RpcAccessibility accessibility, RpcManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));

            // On a server with no OwnerID the server's own ID stands in as owner, so with Owner
            // set, a sender equal to Messenger.UniqueID passes and any other sender fails the
            // Owner test.
            if (manager.IsServer)
            {
                if ((accessibility & RpcAccessibility.Server) != 0 && senderID == manager.Messenger.UniqueID
                    || (accessibility & RpcAccessibility.Clients) != 0 && senderID != manager.Messenger.UniqueID
                    || ((accessibility & RpcAccessibility.Owner) != 0 && senderID == (manager.OwnerID ?? manager.Messenger.UniqueID))
                    || ((accessibility & RpcAccessibility.Slaves) != 0 && senderID != (manager.OwnerID ?? manager.Messenger.UniqueID)))
                {
                    return true;
                }
            }
            else
            {
                // On a client, && binds before ||, so the Clients flag alone admits any sender,
                // and when OwnerID is null the Slaves flag admits any sender too.
                if ((accessibility & RpcAccessibility.Server) != 0 && senderID != manager.Messenger.UniqueID
                    || (accessibility & RpcAccessibility.Clients) != 0
                    || ((accessibility & RpcAccessibility.Owner) != 0 && ((manager.OwnerID == null && senderID != manager.Messenger.UniqueID) || senderID == manager.OwnerID))
                    || ((accessibility & RpcAccessibility.Slaves) != 0 && (manager.OwnerID == null || senderID != manager.OwnerID)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
