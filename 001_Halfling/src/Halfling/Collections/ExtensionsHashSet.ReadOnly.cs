/*
 * Wraps a HashSet in a private adapter that is returned as ICollection<T>. The adapter holds a
 * reference to the set and forwards Count, Contains, CopyTo and enumeration to it, while Add,
 * Remove and Clear throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
	public static partial class ExtensionsHashSet
	{
		/// <summary>
		/// A read-only view of the set: it follows later changes to the set, but can't change it.
		/// </summary>
		public static ICollection<T> AsReadOnly<T>(this HashSet<T> hashSet)
		{
			// The adapter's constructor does not check for null, so without this check a null set
			// would fail only when the view is first used.
			if (hashSet == null)
			{
				throw new ArgumentNullException("hashSet");
			}
			return new ReadOnlyHashSet<T>(hashSet);
		}

		#region ReadOnlyHashSet

		private sealed class ReadOnlyHashSet<T> : ICollection<T>, IReadOnlyCollection<T>
		{
			private readonly HashSet<T> _set;

			public ReadOnlyHashSet(HashSet<T> set)
			{
				_set = set;
			}

			public int Count
			{
				get { return _set.Count; }
			}

			public bool IsReadOnly
			{
				get { return true; }
			}

			public bool Contains(T item)
			{
				return _set.Contains(item);
			}

			public void CopyTo(T[] array, int arrayIndex)
			{
				_set.CopyTo(array, arrayIndex);
			}

			public IEnumerator<T> GetEnumerator()
			{
				return _set.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return _set.GetEnumerator();
			}

			/// <summary>
			/// Because the class is private, callers reach these mutators only through
			/// ICollection&lt;T&gt;; IsReadOnly returns true so they can test before trying.
			/// </summary>
			void ICollection<T>.Add(T item)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			bool ICollection<T>.Remove(T item)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			void ICollection<T>.Clear()
			{
				throw new NotSupportedException("The collection is read-only.");
			}
		}

		#endregion
	}
}
