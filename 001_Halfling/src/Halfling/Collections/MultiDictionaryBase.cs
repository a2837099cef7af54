using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A base for dictionaries that map each key to any number of values. Derived classes supply the storage;
	/// lookups and enumeration are built on <see cref="EnumerateKeys"/> and <see cref="TryEnumerateValuesForKey"/>.
	/// </summary>
	public abstract class MultiDictionaryBase<TKey, TValue> : IEnumerable<KeyValuePair<TKey, IEnumerable<TValue>>>
	{
		#region Abstract Members

		/// <summary>
		/// Gets the number of items as the derived class counts them.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Removes every key and value.
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// Adds <paramref name="value"/> under <paramref name="key"/>.
		/// </summary>
		public abstract void Add(TKey key, TValue value);

		/// <summary>
		/// Removes <paramref name="key"/> with all its values; returns whether it was there.
		/// </summary>
		public abstract bool Remove(TKey key);

		/// <summary>
		/// Removes one <paramref name="value"/> from under <paramref name="key"/>; returns whether it was there.
		/// </summary>
		public abstract bool Remove(TKey key, TValue value);

		/// <summary>
		/// Whether <paramref name="value"/> is held under <paramref name="key"/>.
		/// </summary>
		public abstract bool Contains(TKey key, TValue value);

		/// <summary>
		/// Whether <paramref name="key"/> has any values.
		/// </summary>
		public abstract bool ContainsKey(TKey key);

		/// <summary>
		/// Enumerates the keys.
		/// </summary>
		protected abstract IEnumerator<TKey> EnumerateKeys();

		/// <summary>
		/// Gets an enumerator of the values under <paramref name="key"/>, if the key is there.
		/// </summary>
		protected abstract bool TryEnumerateValuesForKey(TKey key, out IEnumerator<TValue> values);

		#endregion

		#region Virtual Members

		/// <summary>
		/// The number of values under <paramref name="key"/>.
		/// </summary>
		protected virtual int CountValues(TKey key)
		{
			int count = 0;
			IEnumerator<TValue> values;
			if (TryEnumerateValuesForKey(key, out values))
			{
				using (values)
				{
					while (values.MoveNext())
						count++;
				}
			}
			return count;
		}

		/// <summary>
		/// The number of values under all keys.
		/// </summary>
		protected virtual int CountAllValues()
		{
			int count = 0;
			using (IEnumerator<TKey> keys = EnumerateKeys())
			{
				while (keys.MoveNext())
					count += CountValues(keys.Current);
			}
			return count;
		}

		#endregion

		#region Built Members

		/// <summary>
		/// The values under <paramref name="key"/> (empty if there are none).
		/// </summary>
		public IEnumerable<TValue> this[TKey key]
		{
			get
			{
				IEnumerator<TValue> values;
				if (!TryEnumerateValuesForKey(key, out values))
					yield break;
				using (values)
				{
					while (values.MoveNext())
						yield return values.Current;
				}
			}
		}

		/// <summary>
		/// The keys.
		/// </summary>
		public IEnumerable<TKey> Keys
		{
			get
			{
				using (IEnumerator<TKey> keys = EnumerateKeys())
				{
					while (keys.MoveNext())
						yield return keys.Current;
				}
			}
		}

		/// <summary>
		/// Every value under every key.
		/// </summary>
		public IEnumerable<TValue> Values
		{
			get
			{
				foreach (TKey key in Keys)
				{
					foreach (TValue value in this[key])
						yield return value;
				}
			}
		}

		/// <summary>
		/// The number of values under all keys.
		/// </summary>
		public int ValueCount
		{
			get { return CountAllValues(); }
		}

		/// <summary>
		/// The number of values under <paramref name="key"/>.
		/// </summary>
		public int GetValueCount(TKey key)
		{
			return CountValues(key);
		}

		/// <summary>
		/// Adds each of <paramref name="values"/> under <paramref name="key"/>.
		/// </summary>
		public void AddMany(TKey key, IEnumerable<TValue> values)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			foreach (TValue value in values)
				Add(key, value);
		}

		/// <summary>
		/// Enumerates each key with its values.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, IEnumerable<TValue>>> GetEnumerator()
		{
			foreach (TKey key in Keys)
				yield return new KeyValuePair<TKey, IEnumerable<TValue>>(key, this[key]);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
