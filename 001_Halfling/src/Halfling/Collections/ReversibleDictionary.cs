using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace Halfling.Collections
{
	public class ReversibleDictionary<TKey, TValue> :
		IDictionary<TKey, TValue>,
		IReadOnlyDictionary<TKey, TValue>,
		IDictionary
	{

		
		public int Count => _forward.Count;

		public TValue this[TKey key]
		{

			get => _forward[key];

			set
			{

				if (value == null)
					throw new ArgumentNullException(nameof(value));

				if (_forward.TryGetValue(key, out TValue originalValue))
				{

					if (!ValueComparer.Equals(value, originalValue))
					{
						// The value is different

						_forward[key] = value;

						// Remove the key from the collection of keys associated with the original value
						HashSet<TKey> keys = _reverse[originalValue];

						bool removed = keys.Remove(key);

						// If the collection is now empty, remove the entry containing it
						if (keys.Count == 0) removed = _reverse.Remove(originalValue);

						// Now create the new reverse dictionary entry

						if (!_reverse.TryGetValue(value, out keys))
						{

							// Add new entry

							_reverse.Add(value, keys = new HashSet<TKey>(KeyComparer));
						}

						bool added = keys.Add(key);
					}
				}
				else
				{
					// Key doesn't exist currently, add the item

					Add(key, value);
				}
			}
		}

		object IDictionary.this[object key]
		{
			get => this[(TKey)key];
			set => this[(TKey)key] = (TValue)value;
		}

		public Dictionary<TKey, TValue>.KeyCollection Keys => _forward.Keys;

		ICollection<TKey> IDictionary<TKey, TValue>.Keys => Keys;
		ICollection IDictionary.Keys => Keys;
		IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;

		public Dictionary<TKey, TValue>.ValueCollection Values => _forward.Values;

		ICollection IDictionary.Values => Values;
		IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;
		ICollection<TValue> IDictionary<TKey, TValue>.Values => Values;

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => false;

		bool IDictionary.IsReadOnly => false;

		object ICollection.SyncRoot => ((ICollection)_forward).SyncRoot;

		bool ICollection.IsSynchronized => false;

		bool IDictionary.IsFixedSize => false;



		public IEqualityComparer<TKey> KeyComparer => _forward.Comparer;

		public IEqualityComparer<TValue> ValueComparer => _reverse.Comparer;



		public ReversedDictionary Reversed
		{
			get
			{

				if (p_reversed == null)
					p_reversed = new ReversedDictionary(this);

				return p_reversed;
			}
		}




		public ReversibleDictionary()
		{
			_forward = new Dictionary<TKey, TValue>();
			_reverse = new Dictionary<TValue, HashSet<TKey>>();
		}

		public ReversibleDictionary(IDictionary<TKey, TValue> dictionary) : this()
		{

			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			foreach (var kvp in dictionary)
				Add(kvp.Key, kvp.Value);
		}

		public ReversibleDictionary(IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer)
		{
			_forward = new Dictionary<TKey, TValue>(keyComparer);
			_reverse = new Dictionary<TValue, HashSet<TKey>>(valueComparer);
		}

		public ReversibleDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer) : this(keyComparer, valueComparer)
		{

			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			foreach (var kvp in dictionary)
				Add(kvp.Key, kvp.Value);
		}




		public void Add(TKey key, TValue value)
		{

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			_forward.Add(key, value);

			// Get the collection of keys already associated with this value, or create a new one if there isn't one

			if (!_reverse.TryGetValue(value, out HashSet<TKey> keys))
				_reverse.Add(value, keys = new HashSet<TKey>(KeyComparer));

			bool added = keys.Add(key);            // Note: this can't fail because the key was just added to the forward dictionary,
														// so it can't already be associated with any value
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
		void IDictionary.Add(object key, object value) => Add((TKey)key, (TValue)value);

		public bool Remove(TKey key)
		{

			if (_forward.TryGetValue(key, out TValue value))
			{

				// Remove the forward mapping

				bool removed = _forward.Remove(key);

				// Now remove the reverse mapping

				// Remove the key from the collection of keys associated with the value
				HashSet<TKey> keys = _reverse[value];

				removed = keys.Remove(key);

				// If the collection is now empty, remove the entry containing it
				if (keys.Count == 0) removed = _reverse.Remove(value);


				return true;
			}

			return false;
		}

		public bool RemoveValue(TValue value)
		{
			if (_reverse.TryGetValue(value, out HashSet<TKey> keys))
			{
				// Remove each key from the forward collection
				foreach (var key in keys)
					_forward.Remove(key);

				// Now remove the value from the reverse
				bool removed = _reverse.Remove(value);

				return true;
			}

			return false;
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{

			if (_forward.TryGetValue(item.Key, out TValue value))
			{
				// Item found, check if the value matches

				if (!_reverse.Comparer.Equals(value, item.Value))
				{
					// Value doesn't match, can't remove
					throw new InvalidOperationException("The specified value did not match the value associated with the specified key.");
				}


				// Remove the forward mapping

				bool removed = _forward.Remove(item.Key);


				// Now remove the reverse mapping

				// Remove the key from the collection of keys associated with the value
				HashSet<TKey> keys = _reverse[value];

				removed = keys.Remove(item.Key);

				// If the collection is now empty, remove the entry containing it
				if (keys.Count == 0) removed = _reverse.Remove(value);


				return true;
			}

			return false;
		}

		void IDictionary.Remove(object key) => Remove((TKey)key);




		public void Clear()
		{

			_forward.Clear();
			_reverse.Clear();
		}




		public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => _forward.GetEnumerator();

		IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();
		IDictionaryEnumerator IDictionary.GetEnumerator() => GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();



		public bool ContainsKey(TKey key) => _forward.ContainsKey(key);
		public bool ContainsValue(TValue value) => _reverse.ContainsKey(value);


		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) => _forward.TryGetValue(item.Key, out var value) && _reverse.Comparer.Equals(value, item.Value);
		bool IDictionary.Contains(object key) => ContainsKey((TKey)key);

		public IReadOnlyCollection<TKey> GetKeys(TValue value) => _reverse[value];


		public bool TryGetValue(TKey key, out TValue value) => _forward.TryGetValue(key, out value);
		public bool TryGetKeys(TValue value, out IReadOnlyCollection<TKey> keys)
		{
			if (_reverse.TryGetValue(value, out HashSet<TKey> _keys))
			{
				keys = _keys;
				return true;
			}

			keys = null;
			return false;
		}


		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_forward).CopyTo(array, arrayIndex);
		void ICollection.CopyTo(Array array, int index) => ((ICollection)_forward).CopyTo(array, index);


		#region Private fields
		private readonly Dictionary<TKey, TValue> _forward;
		private readonly Dictionary<TValue, HashSet<TKey>> _reverse;

		private ReversedDictionary p_reversed;
		#endregion


		public class ReversedDictionary : IReadOnlyDictionary<TValue, IReadOnlyCollection<TKey>>
		{

			public int Count => _reverse.Count;


			public IReadOnlyCollection<TKey> this[TValue key] => _reverse[key];


			public IEnumerable<TValue> Keys => _reverse.Keys;

			public IEnumerable<IReadOnlyCollection<TKey>> Values => _reverse.Values;



			public ReversedDictionary(ReversibleDictionary<TKey, TValue> reversibleDictionary)
			{
				if (reversibleDictionary == null)
					throw new ArgumentNullException(nameof(reversibleDictionary));

				
				_reverse = reversibleDictionary._reverse;
			}


			public IEnumerator<KeyValuePair<TValue, IReadOnlyCollection<TKey>>> GetEnumerator()
			{

				foreach (var kvp in _reverse)

					yield return new KeyValuePair<TValue, IReadOnlyCollection<TKey>>(kvp.Key, kvp.Value);
			}

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();




			public bool ContainsKey(TValue key) => _reverse.ContainsKey(key);

			public bool TryGetValue(TValue key, out IReadOnlyCollection<TKey> value)
			{
				if (_reverse.TryGetValue(key, out HashSet<TKey> _value))
				{
					value = _value;
					return true;
				}

				value = null;
				return false;
			}


			private readonly Dictionary<TValue, HashSet<TKey>> _reverse;
		}
	}
}
