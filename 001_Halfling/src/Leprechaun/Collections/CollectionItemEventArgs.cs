/*
 * Event arguments for collection changes: the base class carries the affected item, and the
 * indexed variant adds its position.
 */
using System;

namespace Halfling.Events {
	public class CollectionItemEventArgs<TItem> : EventArgs {

		public CollectionItemEventArgs(TItem item) {
			Item = item;
		}

		public TItem Item { get; }

	}

	public class IndexedCollectionItemEventArgs<TItem> : CollectionItemEventArgs<TItem> {

		public IndexedCollectionItemEventArgs(TItem item, int index) : base(item)
		{
			Index = index;
		}

		public int Index { get; }

	}
}
