using System;

namespace Halfling.Events
	{
	/// <summary>
	/// Represents event data used when a value has been added/removed from a collection.
	/// </summary>
	public partial class CollectionItemEventArgs<TItem> : EventArgs
		{
		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionItemEventArgs{TItem}" /> class.
		/// </summary>
		public CollectionItemEventArgs(TItem item)
			{
			Item = item;
			}
		}
	}
