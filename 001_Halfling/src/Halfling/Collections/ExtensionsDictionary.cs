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
			return dict.TryGetValue(key, out otherValue) && EqualityComparer<TValue>.Default.Equals(otherValue, value);
			}

		/// <summary>
		/// Removes every entry that <paramref name="match"/> picks, and returns how many were removed.
		/// </summary>
		public static int RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> dict, Predicate<KeyValuePair<TKey, TValue>> match)
			{
			if (dict == null) throw new ArgumentNullException("dict");
			if (match == null) throw new ArgumentNullException("match");
			List<TKey> doomed = null;
			foreach (KeyValuePair<TKey, TValue> pair in dict)
				{
				if (match(pair))
					(doomed ?? (doomed = new List<TKey>())).Add(pair.Key);
				}
			if (doomed == null)
				return 0;
			foreach (TKey key in doomed)
				dict.Remove(key);
			return doomed.Count;
			}
		}
	}
