/*
 * Fixes the two-argument RPC collection wrapper's collection type to ICollection<TItem>, so any
 * such collection can be wrapped.
 */
using System.Collections.Generic;

namespace Halfling.Network.Rpc
{
    public class RpcCollectionWrapper<TItem> : RpcCollectionWrapper<TItem, ICollection<TItem>>
    {
        /// <summary>
        /// Accessibility defaults to All, and both arguments pass unchanged to the base wrapper.
        /// </summary>
        public RpcCollectionWrapper(ICollection<TItem> collection, RpcAccessibility accessibility = RpcAccessibility.All) : base(collection, accessibility) { }
    }
}
