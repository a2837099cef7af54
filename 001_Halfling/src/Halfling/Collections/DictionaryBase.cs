using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Collections
{
	/// <summary>
	/// A base for dictionaries: derived classes supply the indexer, counting, lookup, removal, clearing and
	/// enumeration; the rest of <see cref="IDictionary{TKey, TValue}"/> is built on those.
	/// </summary>
	public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
	{
		#region Abstract Members

		/// <summary>
		/// Gets the number of entries.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Gets or sets the value for <paramref name="key"/>; setting adds the entry if it is new.
		/// </summary>
		public abstract TValue this[TKey key] { get; set; }

		/// <summary>
		/// Removes the entry for <paramref name="key"/>; returns whether there was one.
		/// </summary>
		public abstract bool Remove(TKey key);

		/// <summary>
		/// Removes every entry.
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// Looks up the value for <paramref name="key"/>.
		/// </summary>
		public abstract bool TryGetValue(TKey key, out TValue value);

		/// <summary>
		/// Enumerates the entries.
		/// </summary>
		public abstract IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

		#endregion

		#region Built Members

		/// <summary>
		/// Whether the dictionary can not be changed. False unless a derived class says otherwise.
		/// </summary>
		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// The keys, in enumeration order.
		/// </summary>
		public virtual ICollection<TKey> Keys
		{
			get { return this.Select(kv => kv.Key).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// The values, in enumeration order.
		/// </summary>
		public virtual ICollection<TValue> Values
		{
			get { return this.Select(kv => kv.Value).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// Adds an entry; throws if the key is already there.
		/// </summary>
		public virtual void Add(TKey key, TValue value)
		{
			if (ContainsKey(key))
				throw new ArgumentException("An entry with the same key already exists.", nameof(key));
			this[key] = value;
		}

		/// <summary>
		/// Whether there is an entry for <paramref name="key"/>.
		/// </summary>
		public virtual bool ContainsKey(TKey key)
		{
			TValue value;
			return TryGetValue(key, out value);
		}

		#endregion

		#region Explicit Interfaces

		IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys
		{
			get { return Keys; }
		}

		IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values
		{
			get { return Values; }
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			TValue value;
			return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			TValue value;
			if (TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value))
				return Remove(item.Key);
			return false;
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(arrayIndex));
			if (array.Length - arrayIndex < Count)
				throw new ArgumentException("The array is too small to hold the dictionary.", nameof(array));
			foreach (KeyValuePair<TKey, TValue> kv in this)
				array[arrayIndex++] = kv;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
