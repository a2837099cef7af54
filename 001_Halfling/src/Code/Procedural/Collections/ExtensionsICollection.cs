/*
 * Extension methods for ICollection<T>: one appends each item of a sequence through the
 * collection's own Add, the other copies the collection into a new array sized from Count.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// LINQalike extension methods for ICollection.
	/// </summary>
	public static class ExtensionsICollection
	{
		/// <summary>
		/// Adds multiple items to a collection.
		/// </summary>
		public static void AddRange<T> (this ICollection<T> collection, IEnumerable<T> items)
		{
			if (collection == null) {
				throw new ArgumentNullException ("collection");
			} else if (items == null) {
				throw new ArgumentNullException ("items");
			}

			// If Add throws partway through, the items added before it stay in the collection.
			foreach (T item in items) {
				collection.Add (item);
			}
		}
		
		public static T[] ToArray<T> (this ICollection<T> collection)
		{
			if (collection == null) {
				throw new ArgumentNullException ("collection");
			}
			
			// An empty collection yields a zero-length array.
			T[] arr = new T[collection.Count];
			collection.CopyTo (arr, 0);
			return arr;
		}
	}
}
