/*
 * Builds event arguments for a requested RPC collection change: each records the item and RpcInfo
 * and sets AcceptRequest from defaultAcceptRequest, true unless given, and the indexed variant
 * also records the index.
 */
using System;

namespace Halfling.Network.Rpc
{
    public partial class RpcCollectionChangeRequestedEventArgs<TItem> : EventArgs
    {
        public RpcCollectionChangeRequestedEventArgs(TItem item, RpcInfo rpcInfo, bool defaultAcceptRequest = true)
        {
            Item = item;
            AcceptRequest = defaultAcceptRequest;
            RpcInfo = rpcInfo;
        }
    }

    public partial class RpcIndexedCollectionChangeRequestedEventArgs<TItem> : RpcCollectionChangeRequestedEventArgs<TItem>
    {
        public RpcIndexedCollectionChangeRequestedEventArgs(TItem item, RpcInfo info, int index, bool defaultAcceptRequest = true) : base(item, info, defaultAcceptRequest)
        {
            Index = index;
        }
    }
}
