/*
 * Extension methods for arrays: lazy enumeration from last element to first, and an equality check
 * that compares lengths first and then each element in order; both throw on a null array.
 */
using System;
using System.Collections.Generic;


namespace Halfling.Collections
{
	public static class ExtensionsArray
	{

		/// <summary>
		/// Because this is an iterator, the null check runs on the first MoveNext, not when the
		/// method is called.
		/// </summary>
		public static IEnumerable<T> Backwards<T>(this T[] array)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));

			for (int i = array.Length - 1; i >= 0; i--)
				yield return array[i];
		}


		public static bool SequenceEqual<T>(this T[] array1, T[] array2)
		{
			if (array1 == null)
				throw new ArgumentNullException(nameof(array1));

			if (array2 == null)
				throw new ArgumentNullException(nameof(array2));


			if (array1.Length != array2.Length)
				return false;

			for (int i = 0; i < array1.Length; i++)
			{
				if (!Equals(array1[i], array2[i]))
					return false;
			}

			return true;
		}
	}
}
