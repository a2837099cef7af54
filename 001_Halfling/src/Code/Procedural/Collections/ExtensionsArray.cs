using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	public static class ExtensionsArray
	{
		/// <summary>
		/// Enumerates array backwards.
		/// </summary>
		/// <param name="array">Array to iterate backwards.</param>
		public static IEnumerable<T> Backwards<T> (this T[] array)
		{
			if (array == null) {
				throw new ArgumentNullException ("array");
			}

			for (int i = array.Length - 1; i >= 0; i--) {
				yield return array[i];
			}
		}

		/// <summary>
		/// Equivalent of IEnumerable.SequenceEqual for arrays (for comparison of Enumerables, use UnorderedEqual in ExtensionsIEnumerable).
		/// </summary>
		public static bool SequenceEqual<T> (this T[] array1, T[] array2)
		{
			if (array1 == null) {
				throw new ArgumentNullException ("array1");
			} else if (array2 == null) {
				throw new ArgumentNullException ("array2");
			}

			if (array1.Length != array2.Length) {
				return false;
			} else {
				for (int i = 0; i < array1.Length; ++i) {
					if (!object.Equals (array1[i], array2[i])) {
						return false;
					}
				}
				return true;
			}
		}
	}
}
