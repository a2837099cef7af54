using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A set whose items can be read by index: kept sorted when made with a comparison, otherwise in the order added.
	/// </summary>
	public class OrderedSet<T> : IEnumerable<T>
	{
		#region Fields

		private readonly List<T> _items = new List<T>();
		private readonly HashSet<T> _set = new HashSet<T>();
		private readonly Comparison<T> _comparison;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a set that keeps items in the order they were added.
		/// </summary>
		public OrderedSet()
		{
		}

		/// <summary>
		/// Creates a set that keeps items sorted by the given comparison.
		/// </summary>
		public OrderedSet(Comparison<T> comparison)
		{
			if (comparison == null) throw new ArgumentNullException(nameof(comparison));
			_comparison = comparison;
		}

		#endregion

		#region Properties

		public int Count { get { return _items.Count; } }

		public T this[int index] { get { return _items[index]; } }

		#endregion

		#region Methods

		/// <summary>
		/// Adds the item unless it is already in the set.
		/// </summary>
		/// <returns>True if it was added.</returns>
		public bool Add(T item)
		{
			if (!_set.Add(item)) return false;
			if (_comparison == null)
			{
				_items.Add(item);
			}
			else
			{
				int index = FindInsertIndex(item);
				_items.Insert(index, item);
			}
			return true;
		}

		public void AddMany(IEnumerable<T> items)
		{
			if (items == null) throw new ArgumentNullException(nameof(items));
			foreach (T item in items) Add(item);
		}

		public bool Remove(T item)
		{
			if (!_set.Remove(item)) return false;
			if (_comparison == null)
			{
				_items.Remove(item);
			}
			else
			{
				// Items that compare equal sit together; find the exact one among them.
				int index = FindInsertIndex(item) - 1;
				while (index >= 0 && _comparison(_items[index], item) == 0)
				{
					if (EqualityComparer<T>.Default.Equals(_items[index], item))
					{
						_items.RemoveAt(index);
						return true;
					}
					index--;
				}
				_items.Remove(item);
			}
			return true;
		}

		public bool Contains(T item)
		{
			return _set.Contains(item);
		}

		public void Clear()
		{
			_items.Clear();
			_set.Clear();
		}

		public int IndexOf(T item)
		{
			return _set.Contains(item) ? _items.IndexOf(item) : -1;
		}

		/// <summary>
		/// The index after the last item that sorts before or equal to the given item.
		/// </summary>
		private int FindInsertIndex(T item)
		{
			int lo = 0, hi = _items.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (_comparison(_items[mid], item) <= 0) lo = mid + 1;
				else hi = mid;
			}
			return lo;
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion
	}
}
