using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Collections
{
  public static class ExtensionsHashSet
  {
    /// <summary>
    /// Returns the first item in the "hashSet".
    /// </summary>
    /// <typeparam name="T">The HashSet's item type.</typeparam>
    /// <param name="hashSet">The HashSet that has the item chosen from. Cannot be null.</param>
    /// <returns>The first item of the "hashSet".</returns>
    /// <exception cref="ArgumentNullException"><paramref name="hashSet"/> is <c>null</c>.</exception>
    /// <exception cref="System.InvalidOperationException"><paramref name="hashSet"/> is empty.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetAnyItem<T>(this HashSet<T> hashSet)
    {
      if (hashSet == null) throw new ArgumentNullException(nameof(hashSet));
      
      using (HashSet<T>.Enumerator iter = hashSet.GetEnumerator())
      {
        if (!iter.MoveNext()) throw new InvalidOperationException("HashSet is empty.");
        return iter.Current;
      }
    }

    /// <summary>
    /// Adds the specified "items" to the "hashSet".
    /// </summary>
    /// <typeparam name="T">The HashSet's and the items' type.</typeparam>
    /// <param name="hashSet">The HashSet to add the "items" to. Cannot be null.</param>
    /// <param name="items">The enumerable type to add to the "hashSet". Cannot be null.</param>
    /// <returns>The number of items that were added.</returns>
    public static int AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
    {
      if (hashSet == null) throw new ArgumentNullException(nameof(hashSet));
      if (items == null) throw new ArgumentNullException(nameof(items));

      int count = 0;
      foreach (T item in items)
      {
        if (hashSet.Add(item)) count++;
      }
      return count;
    }
  }
}
