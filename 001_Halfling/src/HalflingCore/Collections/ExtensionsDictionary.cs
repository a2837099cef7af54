/*
 * Extension methods for Dictionary: one returns whichever entry enumeration yields first, and the
 * other checks that a key is present and mapped to a given value. Both throw ArgumentNullException
 * for a null dictionary.
 */
using System;
using System.Runtime.CompilerServices;

namespace Halfling.Collections
{
	public static class ExtensionsDictionary
	{

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static System.Collections.Generic.KeyValuePair<TKey, TValue> GetAnyItem<TKey, TValue>(this System.Collections.Generic.Dictionary<TKey, TValue> dict)
		{
			if (dict == null) {
				throw new ArgumentNullException(nameof(dict));
			}

			// Dictionary does not define which entry enumerates first, so callers get an arbitrary
			// entry; an empty dictionary throws InvalidOperationException.
			using (var enumerator = dict.GetEnumerator()) {
				if (!enumerator.MoveNext())
					throw new InvalidOperationException("HashSet is empty.");
				return enumerator.Current;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Contains<TKey, TValue>(this System.Collections.Generic.Dictionary<TKey, TValue> dict, TKey key, TValue value) where TValue : IEquatable<TValue>
		{
			if (dict == null) {
				throw new ArgumentNullException(nameof(dict));
			}

			// A missing key returns false without any comparison; otherwise
			// IEquatable<TValue>.Equals compares the stored value with the given one.
			return dict.TryGetValue(key, out var existingValue) && existingValue.Equals(value);
		}

	}
}
