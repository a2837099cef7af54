using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A dictionary that maps each key to any number of values. The same value may stand under a key more than once
	/// (each Add counts; each Remove takes one away), and a key is only present while it has values.
	/// With <c>withHashSet</c> the values of a key are kept hashed (quick Contains/Remove for keys with many values,
	/// no order); otherwise in a list, in the order added.
	/// </summary>
	public class MultiDictionary<TKey, TValue> : MultiDictionaryBase<TKey, TValue>
	{
		#region Fields

		private readonly Dictionary<TKey, ICollection<TValue>> _buckets = new Dictionary<TKey, ICollection<TValue>>();
		private readonly bool _withHashSet;

		#endregion

		#region Constructors

		public MultiDictionary(bool withHashSet = false)
		{
			_withHashSet = withHashSet;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The values under <paramref name="key"/>: a live view (empty if the key has none). Removing through it
		/// removes from the dictionary, and adding through it adds.
		/// </summary>
		public new ICollection<TValue> this[TKey key]
		{
			get { return new KeyView(this, key); }
		}

		/// <summary>
		/// The number of keys.
		/// </summary>
		public override int Count
		{
			get { return _buckets.Count; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds <paramref name="value"/> under <paramref name="key"/>.
		/// </summary>
		public override void Add(TKey key, TValue value)
		{
			ICollection<TValue> bucket;
			if (!_buckets.TryGetValue(key, out bucket))
			{
				bucket = _withHashSet ? (ICollection<TValue>)new HashBag() : new List<TValue>();
				_buckets.Add(key, bucket);
			}
			bucket.Add(value);
		}

		/// <summary>
		/// Removes one <paramref name="value"/> from under <paramref name="key"/>; the key goes when its last value does.
		/// </summary>
		public override bool Remove(TKey key, TValue value)
		{
			ICollection<TValue> bucket;
			if (!_buckets.TryGetValue(key, out bucket) || !bucket.Remove(value))
				return false;
			if (bucket.Count == 0)
				_buckets.Remove(key);
			return true;
		}

		/// <summary>
		/// Removes <paramref name="key"/> and all its values.
		/// </summary>
		public override bool Remove(TKey key)
		{
			return _buckets.Remove(key);
		}

		/// <summary>
		/// Whether <paramref name="key"/> has at least one value.
		/// </summary>
		public override bool ContainsKey(TKey key)
		{
			return _buckets.ContainsKey(key);
		}

		public override bool Contains(TKey key, TValue value)
		{
			ICollection<TValue> bucket;
			return _buckets.TryGetValue(key, out bucket) && bucket.Contains(value);
		}

		public override void Clear()
		{
			_buckets.Clear();
		}

		protected override IEnumerator<TKey> EnumerateKeys()
		{
			return _buckets.Keys.GetEnumerator();
		}

		protected override bool TryEnumerateValuesForKey(TKey key, out IEnumerator<TValue> values)
		{
			ICollection<TValue> bucket;
			values = _buckets.TryGetValue(key, out bucket) ? bucket.GetEnumerator() : null;
			return bucket != null;
		}

		#endregion

		#region KeyView

		private sealed class KeyView : ICollection<TValue>
		{
			private readonly MultiDictionary<TKey, TValue> _owner;
			private readonly TKey _key;

			public KeyView(MultiDictionary<TKey, TValue> owner, TKey key)
			{
				_owner = owner;
				_key = key;
			}

			private ICollection<TValue> Bucket
			{
				get
				{
					ICollection<TValue> bucket;
					return _owner._buckets.TryGetValue(_key, out bucket) ? bucket : null;
				}
			}

			public int Count
			{
				get { ICollection<TValue> b = Bucket; return b == null ? 0 : b.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public void Add(TValue item)
			{
				_owner.Add(_key, item);
			}

			public bool Remove(TValue item)
			{
				return _owner.Remove(_key, item);
			}

			public void Clear()
			{
				_owner.Remove(_key);
			}

			public bool Contains(TValue item)
			{
				return _owner.Contains(_key, item);
			}

			public void CopyTo(TValue[] array, int arrayIndex)
			{
				ICollection<TValue> b = Bucket;
				if (b != null)
					b.CopyTo(array, arrayIndex);
			}

			public IEnumerator<TValue> GetEnumerator()
			{
				ICollection<TValue> b = Bucket;
				return b == null ? ((IEnumerable<TValue>)new TValue[0]).GetEnumerator() : b.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		#endregion

		#region HashBag

		/// <summary>
		/// Hashed values with a count per value, so that a value added twice stays until removed twice.
		/// </summary>
		private sealed class HashBag : ICollection<TValue>
		{
			private readonly Dictionary<TValue, int> _counts = new Dictionary<TValue, int>();
			private int _count;

			public int Count
			{
				get { return _count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public void Add(TValue item)
			{
				int n;
				_counts.TryGetValue(item, out n);
				_counts[item] = n + 1;
				_count++;
			}

			public bool Remove(TValue item)
			{
				int n;
				if (!_counts.TryGetValue(item, out n))
					return false;
				if (n == 1)
					_counts.Remove(item);
				else
					_counts[item] = n - 1;
				_count--;
				return true;
			}

			public void Clear()
			{
				_counts.Clear();
				_count = 0;
			}

			public bool Contains(TValue item)
			{
				return _counts.ContainsKey(item);
			}

			public void CopyTo(TValue[] array, int arrayIndex)
			{
				foreach (TValue item in this)
					array[arrayIndex++] = item;
			}

			public IEnumerator<TValue> GetEnumerator()
			{
				foreach (KeyValuePair<TValue, int> pair in _counts)
				{
					for (int i = 0; i < pair.Value; i++)
						yield return pair.Key;
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		#endregion
	}
}
