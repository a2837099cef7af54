using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Provides an enumerable that is empty
    /// </summary>
    /// <typeparam name="T">The type of item in the enumerable.</typeparam>
    public class EmptyEnumerable<T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the only instance of this class.
        /// </summary>
        public static readonly IEnumerable<T> Instance = new EmptyEnumerable<T>();

        private EmptyEnumerable() {}

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            yield break;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
