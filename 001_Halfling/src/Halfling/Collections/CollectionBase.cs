using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A base for collections: derived classes supply adding, removing, clearing, counting and enumerating;
	/// the rest of <see cref="ICollection{T}"/> is built on those.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public abstract class CollectionBase<T> : ICollection<T>, IReadOnlyCollection<T>, ICollection
	{
		#region Abstract Members

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Adds an item.
		/// </summary>
		public abstract void Add(T item);

		/// <summary>
		/// Removes an item; returns whether it was there.
		/// </summary>
		public abstract bool Remove(T item);

		/// <summary>
		/// Removes every item.
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// Enumerates the items.
		/// </summary>
		public abstract IEnumerator<T> GetEnumerator();

		#endregion

		#region Virtual Members

		/// <summary>
		/// Whether the collection can not be changed. False unless a derived class says otherwise.
		/// </summary>
		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Whether the collection holds <paramref name="item"/> (by the default equality comparer).
		/// </summary>
		public virtual bool Contains(T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			foreach (T t in this)
			{
				if (comparer.Equals(t, item))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Copies the items into <paramref name="array"/> starting at <paramref name="arrayIndex"/>.
		/// </summary>
		public virtual void CopyTo(T[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(arrayIndex));
			if (array.Length - arrayIndex < Count)
				throw new ArgumentException("The array is too small to hold the collection.", nameof(array));
			foreach (T t in this)
				array[arrayIndex++] = t;
		}

		/// <summary>
		/// Adds each of <paramref name="items"/>.
		/// </summary>
		public virtual void AddRange(IEnumerable<T> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			foreach (T t in items)
				Add(t);
		}

		#endregion

		#region Explicit Interfaces

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (array.Length - index < Count)
				throw new ArgumentException("The array is too small to hold the collection.", nameof(array));
			foreach (T t in this)
				array.SetValue(t, index++);
		}

		#endregion
	}
}
