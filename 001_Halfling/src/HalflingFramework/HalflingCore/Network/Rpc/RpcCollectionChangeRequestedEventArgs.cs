using System;

namespace Halfling.Network.Rpc
{
	/// <summary>
	/// Event for collections on outsider requested updates.
	/// </summary>
	public partial class RpcCollectionChangeRequestedEventArgs<TItem> : EventArgs
	{
		/// <summary>
		/// Creates a new <see cref="RpcCollectionChangeRequestedEventArgs{TItem}"/> with an RPC info and a
		/// request-acceptance default value (useful for requesting to add/remove/modify an item).
		/// </summary>
		/// <param name="item">The item associated with the event.</param>
		/// <param name="rpcInfo">The RPC information corresponding to the request.</param>
		/// <param name="defaultAcceptRequest">The default value for <see cref="AcceptRequest"/>.</param>
		public RpcCollectionChangeRequestedEventArgs(TItem item, RpcInfo rpcInfo, bool defaultAcceptRequest = true)
		{
			Item = item;
			AcceptRequest = defaultAcceptRequest;
			RpcInfo = rpcInfo;
		}
	}
}
