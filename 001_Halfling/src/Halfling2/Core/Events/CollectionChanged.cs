/*
 * Event arguments that carry one item, plus a subclass that also carries the item's index; both
 * only store what their constructors receive.
 */
using System;

namespace Halfling.Events
{
    public partial class CollectionItemEventArgs<TItem>
        : EventArgs
    {
        public CollectionItemEventArgs(TItem item)
        {
            Item = item;
        }
    }

    public partial class IndexedCollectionItemEventArgs<TItem>
        : CollectionItemEventArgs<TItem>
    {
        public IndexedCollectionItemEventArgs(TItem item, int index)
            : base(item)
        {
            Index = index;
        }
    }

}
