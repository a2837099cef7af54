using System;

namespace Halfling.Network.Rpc
{
	/// <summary>
	/// Event for collections on outsider requested updates.
	/// </summary>
	public partial class RpcIndexedCollectionChangeRequestedEventArgs<TItem> : RpcCollectionChangeRequestedEventArgs<TItem>
	{
		/// <summary>
		/// Creates a new <see cref="RpcCollectionChangeRequestedEventArgs{TItem}"/> with an RPC info and a
		/// request-acceptance default value (useful for requesting to add/remove/modify an item).
		/// </summary>
		/// <param name="item">The item associated with the event.</param>
		/// <param name="info">The RPC information corresponding to the request.</param>
		/// <param name="index">The index of the item in the collection (for modification), or the desired index of the
		/// item (for adding). Use -1 if not applicable.</param>
		/// <param name="defaultAcceptRequest">The default value for <see cref="AcceptRequest"/>.</param>
		public RpcIndexedCollectionChangeRequestedEventArgs(TItem item, RpcInfo info, int index, bool defaultAcceptRequest = true)
			: base(item, info, defaultAcceptRequest)
		{
			Index = index;
		}
	}
}
