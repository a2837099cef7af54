using System.Collections.Generic;
using System.Linq;

namespace Halfling.Network.Rpc
{
    /// <summary>
    /// A wrapper for a list that ensures rpc network compatibility.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class RpcList<TItem> : RpcListWrapper<TItem, List<TItem>>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="T:RpcList{TItem}"/> class.
        /// </summary>
        /// <param name="accessibility">The accessibility for remote procedure calls.</param>
        public RpcList(RpcAccessibility accessibility = RpcAccessibility.All) : base(new List<TItem>(), accessibility)
        {
        }
    }
}
