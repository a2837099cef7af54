using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Gui.Components.DataBinding
{
	/// <summary>
	/// A list that tells its listeners (e.g. a <see cref="Children.DataBinder{TChild, TData}"/>) which index ranges are
	/// added, updated and removed. It is not an <see cref="IList{T}"/>, so that binding to it always binds to the live list.
	/// </summary>
	/// <typeparam name="T">Type of the items.</typeparam>
	public class ListDataSource<T> : IDataSource<T>
	{
		#region Fields

		private readonly List<T> _items;
		private readonly Dictionary<T, int> _indices;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		/// <param name="trackIndices">
		/// Whether the list keeps a map from item to index, so that IndexOf, Contains and Remove don't search the list.
		/// The items must then be unique.
		/// </param>
		public ListDataSource(bool trackIndices = false)
		{
			_items = new List<T>();
			if (trackIndices)
				_indices = new Dictionary<T, int>();
		}

		/// <summary>
		/// Creates a list holding the given items.
		/// </summary>
		public ListDataSource(IEnumerable<T> items)
			: this(items, false)
		{
		}

		/// <summary>
		/// Creates a list holding the given items.
		/// </summary>
		public ListDataSource(IEnumerable<T> items, bool trackIndices)
			: this(trackIndices)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			_items.AddRange(items);
			RefreshIndices(0);
		}

		#endregion

		#region Events

		public event EventHandler<DataRangeEventArgs> DataRangeAdding;
		public event EventHandler<DataRangeEventArgs> DataRangeAdded;
		public event EventHandler<DataRangeEventArgs> DataRangeUpdating;
		public event EventHandler<DataRangeEventArgs> DataRangeUpdated;
		public event EventHandler<DataRangeEventArgs> DataRangeRemoving;
		public event EventHandler<DataRangeEventArgs> DataRangeRemoved;

		#endregion

		#region Properties

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>Whether the list keeps a map from item to index.</summary>
		public bool TracksIndices
		{
			get { return _indices != null; }
		}

		public T this[int index]
		{
			get { return _items[index]; }
			set
			{
				if (index < 0 || index >= _items.Count)
					throw new ArgumentOutOfRangeException(nameof(index));
				if (_indices != null)
				{
					int existing;
					if (_indices.TryGetValue(value, out existing) && existing != index)
						throw new ArgumentException("The item is already in the list; a list that tracks indices holds each item once.");
				}
				var args = new DataRangeEventArgs(index, 1);
				DataRangeUpdating?.Invoke(this, args);
				if (_indices != null)
				{
					_indices.Remove(_items[index]);
					_indices.Add(value, index);
				}
				_items[index] = value;
				DataRangeUpdated?.Invoke(this, args);
			}
		}

		#endregion

		#region Methods

		public void Add(T item)
		{
			Insert(_items.Count, item);
		}

		public void AddRange(IEnumerable<T> items)
		{
			InsertRange(_items.Count, items);
		}

		public void Insert(int index, T item)
		{
			InsertRange(index, new[] { item });
		}

		public void InsertRange(int index, IEnumerable<T> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (index < 0 || index > _items.Count)
				throw new ArgumentOutOfRangeException(nameof(index));

			// Take a copy first: the items may come from a query over this list.
			var newItems = new List<T>(items);
			if (newItems.Count == 0)
				return;
			if (_indices != null)
			{
				var seen = new HashSet<T>();
				foreach (T item in newItems)
				{
					if (_indices.ContainsKey(item) || !seen.Add(item))
						throw new ArgumentException("The item is already in the list; a list that tracks indices holds each item once.");
				}
			}

			var args = new DataRangeEventArgs(index, newItems.Count);
			DataRangeAdding?.Invoke(this, args);
			_items.InsertRange(index, newItems);
			RefreshIndices(index);
			DataRangeAdded?.Invoke(this, args);
		}

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveRange(index, 1);
			return true;
		}

		public void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}

		public void RemoveRange(int index, int count)
		{
			if (index < 0 || count < 0 || index + count > _items.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count == 0)
				return;

			var args = new DataRangeEventArgs(index, count);
			DataRangeRemoving?.Invoke(this, args);
			if (_indices != null)
			{
				for (int i = index; i < index + count; i++)
					_indices.Remove(_items[i]);
			}
			_items.RemoveRange(index, count);
			RefreshIndices(index);
			DataRangeRemoved?.Invoke(this, args);
		}

		/// <summary>
		/// Removes every item that matches; each run of neighbouring items is removed as one range.
		/// </summary>
		/// <returns>The number of items removed.</returns>
		public int RemoveAll(Predicate<T> match)
		{
			if (match == null)
				throw new ArgumentNullException(nameof(match));

			int removed = 0;
			int i = _items.Count - 1;
			while (i >= 0)
			{
				if (!match(_items[i]))
				{
					i--;
					continue;
				}
				int end = i;
				while (i - 1 >= 0 && match(_items[i - 1]))
					i--;
				RemoveRange(i, end - i + 1);
				removed += end - i + 1;
				i--;
			}
			return removed;
		}

		public void Clear()
		{
			RemoveRange(0, _items.Count);
		}

		public int IndexOf(T item)
		{
			if (_indices != null)
			{
				if (item == null)
					return -1;
				int index;
				return _indices.TryGetValue(item, out index) ? index : -1;
			}
			return _items.IndexOf(item);
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_items.CopyTo(array, arrayIndex);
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

		private void RefreshIndices(int fromIndex)
		{
			if (_indices == null)
				return;
			for (int i = fromIndex; i < _items.Count; i++)
				_indices[_items[i]] = i;
		}

		#endregion
	}
}
