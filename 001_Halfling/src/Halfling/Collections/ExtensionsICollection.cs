using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Provides extension methods for collections.
    /// </summary>
    public static class ExtensionsICollection
    {
        /// <summary>
        /// Adds a range of items onto a collection.
        /// </summary>
        /// <typeparam name="T">The type of item in the collection.</typeparam>
        /// <param name="collection">The collection to add the items onto.</param>
        /// <param name="items">The collection of items to add.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="collection"/> or the <paramref name="items"/> parameter is 
        /// <see langword="null"/>.
        /// </exception>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if(collection == null)
                throw new ArgumentNullException("collection");
            else if(items == null)
                throw new ArgumentNullException("items");

            foreach(T item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Copies the contents of the collection, into a new array.
        /// </summary>
        /// <typeparam name="T">The type of item that the collection holds.</typeparam>
        /// <param name="collection">The collection to convert.</param>
        /// <returns>The array of the collection.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="collection"/> parameter is <see langword="null"/>.
        /// </exception>
        public static T[] ToArray<T>(this ICollection<T> collection)
        {
            if(collection == null)
                throw new ArgumentNullException("collection");

            T[] array = new T[collection.Count];
            collection.CopyTo(array, 0);

            return array;
        }
    }
}
