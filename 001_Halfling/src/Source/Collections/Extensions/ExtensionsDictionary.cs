using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Halfling.Collections
{
  public static class ExtensionsDictionary
  {
    /// <summary>
    /// Returns the first item in the "dict".
    /// </summary>
    /// <typeparam name="TKey">The dictionary's key type.</typeparam>
    /// <typeparam name="TValue">The dictionary's value type.</typeparam>
    /// <param name="dict">The dictionary the selected item is from. Cannot be null.</param>
    /// <returns>The first item in the "dict".</returns>
    /// <exception cref="ArgumentNullException"><paramref name="dict"/> is <c>null</c>.</exception>
    /// <exception cref="System.InvalidOperationException"><paramref name="dict"/> is empty.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static KeyValuePair<TKey, TValue> GetAnyItem<TKey, TValue>(this Dictionary<TKey, TValue> dict)
    {
      if (dict == null) throw new ArgumentNullException(nameof(dict));
      
      using (Dictionary<TKey, TValue>.Enumerator iter = dict.GetEnumerator())
      {
        if (!iter.MoveNext()) throw new InvalidOperationException("HashSet is empty.");
        return iter.Current;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Contains<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
      where TValue : IEquatable<TValue>
    {
      if (dict == null) throw new ArgumentNullException(nameof(dict));

      return dict.TryGetValue(key, out var cValue) && cValue.Equals(value);
    }
  }
}
