using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Collections
	{
	/// <summary>
	/// Various helpful extension methods.
	/// </summary>
	public static class ExtensionsHashSet
		{
		/// <summary>
		/// Gets any random item in hashset, or throws if it's empty. Useful for iterations where modification is a concern.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T GetAnyItem<T>(this HashSet<T> hashSet)
			{
			if (hashSet == null) throw new ArgumentNullException("hashSet");
			using (var enumerator = hashSet.GetEnumerator())
				{
				if (!enumerator.MoveNext()) throw new InvalidOperationException("HashSet is empty.");
				return enumerator.Current;
				}
			}

		/// <summary>
		/// Adds all items in the specified collection to this hashset, returning how many were added.
		/// </summary>
		public static int AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
			{
			if (hashSet == null) throw new ArgumentNullException("hashSet");
			if (items == null) throw new ArgumentNullException("items");
			int added = 0;
			foreach (var value in items)
				{
				if (hashSet.Add(value)) added++;
				}
			return added;
			}
		}
	}
