using System.Collections.Generic;
using System.Linq;

namespace Halfling.Network.Rpc
{
    /// <summary>
    /// A wrapper for collections that ensures rpc network compatibility.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class RpcCollectionWrapper<TItem> : RpcCollectionWrapper<TItem, ICollection<TItem>>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="T:RpcCollectionWrapper{TItem}"/> class.
        /// </summary>
        /// <param name="collection">The collection to wrap.</param>
        /// <param name="accessibility">The accessibility for remote procedure calls.</param>
        public RpcCollectionWrapper(ICollection<TItem> collection, RpcAccessibility accessibility = RpcAccessibility.All) : base(collection, accessibility)
        {
        }
    }
}
