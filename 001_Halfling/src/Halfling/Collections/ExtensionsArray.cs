using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Provides extension methods that apply to arrays
    /// </summary>
    public static class ExtensionsArray
    {
        /// <summary>
        /// Enumerates the content of the array, but backwards.
        /// </summary>
        /// <typeparam name="T">The type of item that the array holds.</typeparam>
        /// <param name="array">The array to enumerate in reverse.</param>
        /// <returns>The backwards enumerator.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="array"/> parameter is <see langword="null"/>.
        /// </exception>
        public static IEnumerable<T> Backwards<T>(this T[] array)
        {
            if(array == null)
                throw new ArgumentNullException("array");

            for(int i = array.Length - 1; i >= 0; i--)
                yield return array[i];
        }

        /// <summary>
        /// Determines if two arrays are equal. this is done by looking at the 
        /// values of the arrays.
        /// </summary>
        /// <typeparam name="T">The type of item that the arrays holds.</typeparam>
        /// <param name="array1">The first array to compare.</param>
        /// <param name="array2">The second array to compare.</param>
        /// <returns><see langword="true"/> if the arrays are equal, meaning each 
        /// value contained in them are equal.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="array1"/> or the <paramref name="array2"/> parameter is 
        /// <see langword="null"/>.
        /// </exception>
        public static bool SequenceEqual<T>(this T[] array1, T[] array2)
        {
            if(array1 == null)
                throw new ArgumentNullException("array1");

            if(array2 == null)
                throw new ArgumentNullException("array2");

            if(array1.Length != array2.Length)
                return false;

            for(int i = 0; i < array1.Length; i++)
            {
                if(!Object.Equals(array1[i], array2[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A read-only collection over the array.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<T> ToCollection<T>(this T[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            return new System.Collections.ObjectModel.ReadOnlyCollection<T>(array);
        }
    }
}
