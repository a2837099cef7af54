using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Collections
	{
	/// <summary>
	/// Various helpful extension methods.
	/// </summary>
	public static class ExtensionsDictionary
		{
		/// <summary>
		/// Gets any random item in dictionary, or throws if it's empty. Useful for iterations where modification is a concern.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static KeyValuePair<TKey, TValue> GetAnyItem<TKey, TValue>(this Dictionary<TKey, TValue> dict)
			{
			if (dict == null) throw new ArgumentNullException("dict");
			using (var enumerator = dict.GetEnumerator())
				{
				if (!enumerator.MoveNext()) throw new InvalidOperationException("HashSet is empty.");
				return enumerator.Current;
				}
			}

		/// <summary>
		/// Gets if a specific value exists in a dictionary for a specific key (false if not).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Contains<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value) where TValue : IEquatable<TValue>
			{
			if (dict == null) throw new ArgumentNullException("dict");
			TValue otherValue;
			return dict.TryGetValue(key, out otherValue) && otherValue.Equals(value);
			}
		}
	}
