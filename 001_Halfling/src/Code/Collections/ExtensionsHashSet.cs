using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Collections
{
	public static partial class ExtensionsHashSet
	{
		/// <summary>
		/// Returns any item in set. Looping over the HashSet is the fastest way to obtain it.
		/// 
		/// "Any" means "the first one encountered", in the sense that running sets with same data won't obtain the same item on successive calls. See
		/// this as short hand for 'GetEnumerator().Current'.
		/// </summary>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		public static T GetAnyItem<T> (this HashSet<T> hashSet)
		{
			if (hashSet == null) {
				throw new ArgumentNullException ("hashSet");
			}
			
			using (HashSet<T>.Enumerator en = hashSet.GetEnumerator ()) {
				if (!en.MoveNext ()) {
					throw new InvalidOperationException ("HashSet is empty.");
				}
				return en.Current;
			}
		}

		/// <summary>
		/// Adds multiple items to hash set, and returns the number of elements that were actually added.
		/// </summary>
		public static int AddRange<T> (this HashSet<T> hashSet, IEnumerable<T> items)
		{
			if (hashSet == null) {
				throw new ArgumentNullException ("hashSet");
			} else if (items == null) {
				throw new ArgumentNullException ("items");
			}

			int added = 0;
			foreach (T item in items) {
				if (hashSet.Add (item)) {
					++added;
				}
			}
			return added;
		}
	}
}
