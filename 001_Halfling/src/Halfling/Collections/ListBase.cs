using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A base for indexed lists: derived classes supply the indexer, counting, inserting and removing at an index;
	/// the rest of <see cref="IList{T}"/> is built on those.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public abstract class ListBase<T> : CollectionBase<T>, IList<T>, IReadOnlyList<T>
	{
		#region Abstract Members

		/// <summary>
		/// Gets or sets the item at <paramref name="index"/>.
		/// </summary>
		public abstract T this[int index] { get; set; }

		/// <summary>
		/// Inserts <paramref name="item"/> at <paramref name="index"/>.
		/// </summary>
		public abstract void Insert(int index, T item);

		/// <summary>
		/// Removes the item at <paramref name="index"/>.
		/// </summary>
		public abstract void RemoveAt(int index);

		#endregion

		#region Built Members

		/// <summary>
		/// Adds <paramref name="item"/> at the end.
		/// </summary>
		public override void Add(T item)
		{
			Insert(Count, item);
		}

		/// <summary>
		/// Removes the first occurrence of <paramref name="item"/>; returns whether there was one.
		/// </summary>
		public override bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		/// <summary>
		/// Removes every item, last first.
		/// </summary>
		public override void Clear()
		{
			for (int i = Count - 1; i >= 0; i--)
				RemoveAt(i);
		}

		/// <summary>
		/// Whether the list holds <paramref name="item"/>.
		/// </summary>
		public override bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// The index of the first occurrence of <paramref name="item"/>, or -1.
		/// </summary>
		public virtual int IndexOf(T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			int count = Count;
			for (int i = 0; i < count; i++)
			{
				if (comparer.Equals(this[i], item))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Removes <paramref name="count"/> items starting at <paramref name="index"/>.
		/// </summary>
		public virtual void RemoveRange(int index, int count)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			if (index + count > Count)
				throw new ArgumentException("The range runs past the end of the list.");
			for (int i = index + count - 1; i >= index; i--)
				RemoveAt(i);
		}

		/// <summary>
		/// Enumerates the items by index.
		/// </summary>
		public override IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		#endregion
	}
}
