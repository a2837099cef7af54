/*
 * Extension helpers for ICollection: appending a sequence item by item through Add, and copying
 * the contents into a new array sized by Count.
 */
using System;
using System.Collections.Generic;



namespace Halfling.Collections
{
	public static class ExtensionsICollection
	{

		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));

			if (items == null)
				throw new ArgumentNullException(nameof(items));


			foreach (T item in items)
				collection.Add(item);
		}

		public static T[] ToArray<T>(this ICollection<T> collection)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));


			// Create new array and copy contents

			T[] array = new T[collection.Count];
			// Copying starts at index 0, so the array holds exactly Count items, and an empty
			// collection gives a zero-length array.
			collection.CopyTo(array, 0);

			return array;
		}
	}
}
