using System;

namespace Halfling.Events
	{
	/// <summary>
	/// Represents event data used when a value has been added/removed from an indexed collection.
	/// </summary>
	public partial class IndexedCollectionItemEventArgs<TItem> : CollectionItemEventArgs<TItem>
		{
		/// <summary>
		/// Initializes a new instance of the <see cref="IndexedCollectionItemEventArgs{TItem}" /> class.
		/// </summary>
		public IndexedCollectionItemEventArgs(TItem item, int index)
			: base(item)
			{
			Index = index;
			}
		}
	}
