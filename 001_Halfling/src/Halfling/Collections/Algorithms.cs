using System;
using System.Collections.Generic;
using System.Text;

namespace Halfling.Collections
{
	/// <summary>
	/// Searches and views over lists and sequences.
	/// </summary>
	public static class Algorithms
	{
		#region Range

		/// <summary>
		/// A live view of <paramref name="count"/> items of <paramref name="list"/> starting at <paramref name="start"/>:
		/// reading and writing the view reads and writes the list, and inserting or removing through the view
		/// inserts or removes in the list.
		/// </summary>
		public static IList<T> Range<T>(IList<T> list, int start, int count)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));
			if (start < 0 || start > list.Count || (start == list.Count && count != 0))
				throw new ArgumentOutOfRangeException(nameof(start));
			if (count < 0 || count > list.Count || start + count > list.Count)
				throw new ArgumentOutOfRangeException(nameof(count));
			return new ListRange<T>(list, start, count);
		}

		private sealed class ListRange<T> : ListBase<T>
		{
			private readonly IList<T> _list;
			private readonly int _start;
			private int _count;

			public ListRange(IList<T> list, int start, int count)
			{
				_list = list;
				_start = start;
				_count = count;
			}

			public override int Count
			{
				get { return Math.Min(_count, Math.Max(_list.Count - _start, 0)); }
			}

			public override T this[int index]
			{
				get
				{
					CheckIndex(index, Count);
					return _list[_start + index];
				}
				set
				{
					CheckIndex(index, Count);
					_list[_start + index] = value;
				}
			}

			public override bool IsReadOnly
			{
				get { return _list.IsReadOnly; }
			}

			public override void Insert(int index, T item)
			{
				CheckIndex(index, Count + 1);
				_list.Insert(_start + index, item);
				_count++;
			}

			public override void RemoveAt(int index)
			{
				CheckIndex(index, Count);
				_list.RemoveAt(_start + index);
				_count--;
			}

			private static void CheckIndex(int index, int limit)
			{
				if (index < 0 || index >= limit)
					throw new ArgumentOutOfRangeException(nameof(index));
			}
		}

		#endregion

		#region Searching

		/// <summary>
		/// The index of the first item of <paramref name="list"/> equal to <paramref name="item"/>, or -1.
		/// </summary>
		public static int IndexOf<T>(IList<T> list, T item)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < list.Count; i++)
			{
				if (comparer.Equals(list[i], item))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The index of the last item of <paramref name="list"/> equal to <paramref name="item"/>, or -1.
		/// </summary>
		public static int LastIndexOf<T>(IList<T> list, T item)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (comparer.Equals(list[i], item))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The index of the first item of <paramref name="list"/> that matches <paramref name="predicate"/>, or -1.
		/// </summary>
		public static int FindIndex<T>(IList<T> list, Predicate<T> predicate)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));
			if (predicate == null)
				throw new ArgumentNullException(nameof(predicate));
			for (int i = 0; i < list.Count; i++)
			{
				if (predicate(list[i]))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The index of the last item of <paramref name="list"/> that matches <paramref name="predicate"/>, or -1.
		/// </summary>
		public static int FindLastIndex<T>(IList<T> list, Predicate<T> predicate)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));
			if (predicate == null)
				throw new ArgumentNullException(nameof(predicate));
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i]))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Whether any item of <paramref name="collection"/> matches <paramref name="predicate"/>.
		/// </summary>
		public static bool Exists<T>(IEnumerable<T> collection, Predicate<T> predicate)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));
			if (predicate == null)
				throw new ArgumentNullException(nameof(predicate));
			foreach (T item in collection)
			{
				if (predicate(item))
					return true;
			}
			return false;
		}

		#endregion

		#region Text

		/// <summary>
		/// The items as text: "{a,b,c}" (null items as "null").
		/// </summary>
		public static string ToString<T>(IEnumerable<T> collection)
		{
			if (collection == null)
				return "null";
			var builder = new StringBuilder("{");
			bool first = true;
			foreach (T item in collection)
			{
				if (!first)
					builder.Append(',');
				builder.Append(item == null ? "null" : item.ToString());
				first = false;
			}
			return builder.Append('}').ToString();
		}

		#endregion
	}
}
