/*
 * Extension methods for HashSet: fetching an arbitrary element and adding many elements while
 * counting how many were new.
 */
using System;
using System.Runtime.CompilerServices;

namespace Halfling.Collections
{

	public static class ExtensionsHashSet
	{

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T GetAnyItem<T>(this System.Collections.Generic.HashSet<T> hashSet)
		{
			if (hashSet == null) {
				throw new ArgumentNullException(nameof(hashSet));
			}

			// HashSet gives no ordering, so the returned element is whichever enumeration yields
			// first; an empty set throws.
			using (var enumerator = hashSet.GetEnumerator()) {
				if (!enumerator.MoveNext())
					throw new InvalidOperationException("HashSet is empty.");
				return enumerator.Current;
			}
		}

		public static int AddRange<T>(this System.Collections.Generic.HashSet<T> hashSet, System.Collections.Generic.IEnumerable<T> items)
		{
			if (hashSet == null) {
				throw new ArgumentNullException(nameof(hashSet));
			}

			if (items == null) {
				throw new ArgumentNullException(nameof(items));
			}

			// Only elements that HashSet.Add accepts are counted, so values already present or
			// repeated in items count once at most; for set {1,2} and items [2,3,3] the result is
			// 1.
			int countAdded = 0;
			foreach (T value in items) {
				if (hashSet.Add(value)) {
					countAdded++;
				}
			}
			return countAdded;
		}

	}
}
