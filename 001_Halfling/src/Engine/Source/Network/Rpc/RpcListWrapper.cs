using System.Collections.Generic;
using System.Linq;

namespace Halfling.Network.Rpc
{
    /// <summary>
    /// A wrapper for lists that ensures rpc network compatibility.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class RpcListWrapper<TItem> : RpcListWrapper<TItem, IList<TItem>>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="T:RpcListWrapper{TItem}"/> class.
        /// </summary>
        /// <param name="list">The list to wrap.</param>
        /// <param name="accessibility">The accessibility for remote procedure calls.</param>
        public RpcListWrapper(IList<TItem> list, RpcAccessibility accessibility = RpcAccessibility.All) : base(list, accessibility)
        {
        }
    }
}
