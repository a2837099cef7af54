using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Collections
{
	/// <summary>
	/// LINQalike extension methods for IEnumerable.
	/// </summary>
	public static class ExtensionsIEnumerable
	{
		/// <summary>
		/// Returns whether the enumerable is empty.
		/// </summary>
		public static bool IsEmpty<T> (this IEnumerable<T> enumerable)
		{
			if (enumerable == null) {
				throw new ArgumentNullException ("enumerable");
			}

			// Diverging from On philosophy of just relying on Count, since that doesn't exist here
			return !enumerable.GetEnumerator ().MoveNext ();
		}

		/// <summary>
		/// Return whether all items in the source enumerable do not satisfy a condition.
		/// </summary>
		public static bool IsEmpty<T> (this IEnumerable<T> enumerable, Func<T, bool> predicate)
		{
			if (enumerable == null) {
				throw new ArgumentNullException ("enumerable");
			}

			if (predicate == null) {
				throw new ArgumentNullException ("predicate");
			}

			return enumerable.All (obj => !predicate (obj));
		}

		/// <summary>
		/// Obtains a hash code from a sequence by combining the hash codes of the elements.
		/// </summary>
		public static int GetSequenceHashCode (this System.Collections.IEnumerable enumerable)
		{
			if (enumerable == null) {
				throw new ArgumentNullException ("enumerable");
			}

			int hash = 17;
			foreach (object element in enumerable) {
				int count = element == null ? 0 : element.GetHashCode ();
				hash = hash * 23 + count;
			}
			return hash;
		}

		/// <summary>
		/// Returns whether two IEnumerables contain equal items, deeming order irrelevant.
		/// </summary>
		public static bool UnorderedEqual<T> (this IEnumerable<T> first, IEnumerable<T> second)
		{
			return UnorderedEqual (first, second, null);
		}

		public static bool UnorderedEqual<T> (this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer)
		{
			if (first == null) {
				throw new ArgumentNullException ("first");
			} else if (second == null) {
				throw new ArgumentNullException ("second");
			}

			Dictionary<T, int> counts = new Dictionary<T, int> (comparer ?? EqualityComparer<T>.Default);

			// initialize
			foreach (T item in first) {
				int oldcount;
				if (counts.TryGetValue (item, out oldcount)) {
					counts[item] = oldcount + 1;
				} else {
					counts.Add (item, 1);
				}
			}

			// add to
			foreach (T item in second) {
				int oldcount;
				if (counts.TryGetValue (item, out oldcount)) {
					counts[item] = oldcount - 1;
				} else {
					return false;
				}
			}

			// check
			return counts.Values.All (count => count == 0);
		}
	}
}
