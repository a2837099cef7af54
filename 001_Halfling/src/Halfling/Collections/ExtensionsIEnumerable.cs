using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Provides extension methods that work on any <see cref="IEnumerable"/>
    /// and <see cref="IEnumerable{T}"/> interface.
    /// </summary>
    public static class ExtensionsIEnumerable
    {
        /// <summary>
        /// Determines if the enumerable is empty.
        /// </summary>
        /// <typeparam name="T">The type of item that the enumerable holds.</typeparam>
        /// <param name="enumerable">The enumerable to determine if it is empty.</param>
        /// <returns><see langword="true"/> if the enumerable is empty; otherwise, 
        /// <see langword="false"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="enumerable"/> parameter is <see langword="null"/>.
        /// </exception>
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            if(enumerable == null)
                throw new ArgumentNullException("enumerable");

            return !enumerable.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// Determines if the enumerable is empty, based on a predicate method.
        /// </summary>
        /// <typeparam name="T">The type of item that the enumerable holds.</typeparam>
        /// <param name="enumerable">
        /// The enumerable to determine if it is empty.
        /// </param>
        /// <param name="predicate">
        /// The method called on each item of the enumerable, until an item is found that 
        /// evaluates <see langword="true"/>. If an item is found that evaluates this method 
        /// to <see langword="true"/>, then this method will return 
        /// <see langword="false"/>, since it was not empty.
        /// </param>
        /// <returns><see langword="true"/> if the enumerable is empty; otherwise, 
        /// <see langword="false"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="enumerable"/> or the <paramref name="predicate"/> 
        /// parameter is <see langword="null"/>.
        /// </exception>
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if(enumerable == null)
                throw new ArgumentNullException("enumerable");
            else if(predicate == null)
                throw new ArgumentNullException("predicate");

            return enumerable.All(obj => !predicate(obj));
        }

        /// <summary>
        /// Gets the hash code for the data in the enumerable collection. This hash code is 
        /// based on the data, so items in the enumerable that are equivalent, as specified 
        /// by their <see cref="Object.Equals(object)"/> methods, will provide the same hash code. Also, 
        /// the order of the items in the enumerable affect the hash code.
        /// </summary>
        /// <param name="enumerable">The enumerable to get the hash code for.</param>
        /// <returns>The hash of the data in the enumerable.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="enumerable"/> parameter is <see langword="null"/>.
        /// </exception>
        public static int GetSequenceHashCode(this IEnumerable enumerable)
        {
            if(enumerable == null)
                throw new ArgumentNullException("enumerable");

            unchecked
            {
                int hashCode = 17;

                foreach(object obj in enumerable)
                {
                    int itemHash = (obj != null) ? obj.GetHashCode() : 0;
                    hashCode = hashCode * 23 + itemHash;
                }

                return hashCode;
            }
        }

        /// <summary>
        /// Determines functional equality by comparing the elements between collections in an 
        /// unordered fashion.
        /// </summary>
        /// <typeparam name="T">The type of item that the enumerables holds.</typeparam>
        /// <param name="first">
        /// The first enumerable to determine if it holds the same elements in the second parameter.
        /// </param>
        /// <param name="second">
        /// The second enumerable to determine if it holds the same elements in the first parameter.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the first parameter and second parameter have the same 
        /// elements; otherwise, <see langword="false"/>. This does not take into account the 
        /// order of the items in the enumerables.
        /// </returns>
        public static bool UnorderedEqual<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return UnorderedEqual<T>(first, second, null);
        }

        /// <summary>
        /// Determines functional equality by comparing the elements between collections in an 
        /// unordered fashion.
        /// </summary>
        /// <typeparam name="T">The type of item that the enumerables holds.</typeparam>
        /// <param name="first">
        /// The first enumerable to determine if it holds the same elements in the second parameter.
        /// </param>
        /// <param name="second">
        /// The second enumerable to determine if it holds the same elements in the first parameter.
        /// </param>
        /// <param name="comparer">
        /// The <see cref="IEqualityComparer{T}"/> that will be used to determine if two 
        /// elements are the same. If this parameter is <see langword="null"/>, then
        /// <see cref="EqualityComparer{T}.Default"/> will be used.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the first parameter and second parameter have the same 
        /// elements; otherwise, <see langword="false"/>. This does not take into account the 
        /// order of the items in the enumerables.
        /// </returns>
        public static bool UnorderedEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, 
            IEqualityComparer<T> comparer)
        {
            if(first == null)
                throw new ArgumentNullException("first");
            else if(second == null)
                throw new ArgumentNullException("second");

            int nullCount = 0;
            Dictionary<T, int> firstCount = null;
            firstCount = new Dictionary<T, int>(comparer ?? EqualityComparer<T>.Default);

            foreach(T item in first)
            {
                int curCount;

                if(item == null)
                {
                    nullCount++;
                    continue;
                }

                if(firstCount.TryGetValue(item, out curCount))
                    firstCount[item] = curCount + 1;
                else
                    firstCount.Add(item, 1);
            }

            foreach(T item in second)
            {
                int curCount;

                if(item == null)
                {
                    nullCount--;
                    continue;
                }

                if(firstCount.TryGetValue(item, out curCount))
                    firstCount[item] = curCount - 1;
                else
                    return false;
            }

            return nullCount == 0 && firstCount.Values.All(count => count == 0);
        }
    }
}
