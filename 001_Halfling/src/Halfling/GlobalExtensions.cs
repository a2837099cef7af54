using System.Collections.Generic;

namespace Halfling
{
    /// <summary>
    /// Global methods that add extra behavior to macros that are always available in C#.
    /// </summary>
    public static class GlobalExtensions
    {
        /// <summary>
        /// Deconstructs the key/value pair into a 2-tuple.
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp,
                                                     out TKey key, out TValue value)
        {
            key = kvp.Key;
            value = kvp.Value;
        }
    }
}
