using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Provides Extension methods for IList and IEnumerable types, and is implemented
    /// safely so that an interface can be generically used.
    /// </summary>
    public static class ExtensionsIList
    {
        /// <summary>
        /// Inserts a range of items in the middle of the list.
        /// </summary>
        /// <typeparam name="T">The type of item in the list.</typeparam>
        /// <param name="list">The list to insert items into.</param>
        /// <param name="index">The position to start adding items.</param>
        /// <param name="items">The items to add to the list.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> or the <paramref name="items"/> parameter is 
        /// <see langword="null"/>.
        /// </exception>
        public static void InsertRange<T>(this IList<T> list, int index, IEnumerable<T> items)
        {
            if(list == null)
                throw new ArgumentNullException("list");
            else if(items == null)
                throw new ArgumentNullException("items");

            foreach(T item in items)
                list.Insert(index++, item);
        }

        /// <summary>
        /// Copies from the sequence to the array.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to get the items from.</param>
        /// <param name="array">The array to copy to.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static void CopyTo<T>(this IList<T> list, T[] array)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            list.CopyTo(array, 0);
        }

        /// <summary>
        /// Copies from the sequence to the array.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to get the items from.</param>
        /// <param name="index">The position to start copying from.</param>
        /// <param name="array">The array to copy to.</param>
        /// <param name="arrayIndex">The position to start copying in the array.</param>
        /// <param name="count">The amount of items to copy.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static void CopyTo<T>(this IList<T> list, int index, T[] array, 
            int arrayIndex, int count)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            Algorithms.Range(list, index, count).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Converts the contents of the list to a new array.
        /// </summary>
        /// <typeparam name="T">The type of item the list holds.</typeparam>
        /// <param name="list">The list to convert.</param>
        /// <returns>The array of the list.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static T[] ToArray<T>(this IList<T> list)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            T[] array = new T[list.Count];
            list.CopyTo(array, 0);

            return array;
        }

        /// <summary>
        /// Enumerates the list, but starts from the back and works towards the beginning.
        /// </summary>
        /// <typeparam name="T">The type of item the list holds.</typeparam>
        /// <param name="list">The list to get the items from.</param>
        /// <returns>The backwards enumerator.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static IEnumerable<T> Backwards<T>(this IList<T> list)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            for(int i = list.Count - 1; i >= 0; i--)
                yield return list[i];
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="index">The position to start searching from.</param>
        /// <param name="predicate">The predicate method call.</param>
        /// <returns>The matching index.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int FindIndex<T>(this IList<T> list, int index, Predicate<T> predicate)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.FindIndex(Algorithms.Range(list, index, list.Count - index), predicate);

            if(foundIndex < 0)
                return -1;

            return foundIndex + index;
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="index">The position to start searching from.</param>
        /// <param name="count">The number of elements to search.</param>
        /// <param name="predicate">The predicate method call.</param>
        /// <returns>The matching index.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int FindIndex<T>(this IList<T> list, int index, int count, Predicate<T> predicate)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.FindIndex(Algorithms.Range(list, index, count), predicate);

            if(foundIndex < 0)
                return -1;

            return foundIndex + index;
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="index">The end position to start searching from.</param>
        /// <param name="predicate">The predicate method call.</param>
        /// <returns>The matching index.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int FindLastIndex<T>(this IList<T> list, int index, Predicate<T> predicate)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            return Algorithms.FindLastIndex(Algorithms.Range(list, 0, index + 1), predicate);
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="index">The position to start searching from.</param>
        /// <param name="count">The number of elements to search.</param>
        /// <param name="predicate">The predicate method call.</param>
        /// <returns>The matching index.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int FindLastIndex<T>(this IList<T> list, int index, int count, Predicate<T> predicate)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.FindLastIndex(Algorithms.Range(list, index - count + 1, count), predicate);

            if(foundIndex >= 0)
                return foundIndex + index - count + 1;

            return -1;
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="item">The item to look for.</param>
        /// <param name="index">The position to start searching from.</param>
        /// <returns>The zero based based index if found, or -1 if not found.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int IndexOf<T>(this IList<T> list, T item, int index)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.Range(list, index, list.Count - index).IndexOf(item);

            if(foundIndex >= 0)
                return foundIndex + index;

            return -1;
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="item">The item to look for.</param>
        /// <param name="index">The position to start searching from.</param>
        /// <param name="count">The number of elements to search.</param>
        /// <returns>The zero based based index if found, or -1 if not found.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int IndexOf<T>(this IList<T> list, T item, int index, int count)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.Range(list, index, count).IndexOf(item);

            if(foundIndex >= 0)
                return foundIndex + index;

            return -1;
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="item">The item to look for.</param>
        /// <param name="index">The end position to start searching from.</param>
        /// <returns>The zero based based index if found, or -1 if not found.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int LastIndexOf<T>(this IList<T> list, T item, int index)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.LastIndexOf(Algorithms.Range(list, 0, index + 1), item);

            return foundIndex;
        }

        /// <summary>
        /// Searches this list for an element that matches.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item contained in the list.
        /// </typeparam>
        /// <param name="list">The list to search.</param>
        /// <param name="item">The item to look for.</param>
        /// <param name="index">The position to start searching from.</param>
        /// <param name="count">The number of elements to search.</param>
        /// <returns>The zero based based index if found, or -1 if not found.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int LastIndexOf<T>(this IList<T> list, T item, int index, int count)
        {
            if(list == null)
                throw new ArgumentNullException("list");

            int foundIndex = Algorithms.LastIndexOf(Algorithms.Range(list, index - count + 1, count), item);

            if(foundIndex >= 0)
                return foundIndex + index - count + 1;

            return -1;
        }

        /// <summary>
        /// Determines if two lists are equal. this is done by looking at the 
        /// values of the lists.
        /// </summary>
        /// <typeparam name="T">The type of item that the lists holds.</typeparam>
        /// <param name="list1">The first list to compare.</param>
        /// <param name="list2">The second list to compare.</param>
        /// <returns><see langword="true"/> if the lists are equal, meaning each 
        /// value contained in them are equal.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="list1"/> or the <paramref name="list2"/> parameter is 
        /// <see langword="null"/>.
        /// </exception>
        public static bool SequenceEqual<T>(this IList<T> list1, IList<T> list2)
        {
            if(list1 == null)
                throw new ArgumentNullException("list1");

            if(list2 == null)
                throw new ArgumentNullException("list2");

            if(list1.Count != list2.Count)
                return false;

            for(int i = 0; i < list1.Count; i++)
            {
                if(!Object.Equals(list1[i], list2[i]))
                    return false;
            }

            return true;
        }
    }
}
