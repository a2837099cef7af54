/*
 * Groups values of type T under integer keys, keeping each key's bucket in three structures at
 * once: a sorted key list, a key-to-bucket dictionary and a doubly linked chain of buckets ordered
 * by key and starting at _firstBucket. Add finds or creates a bucket, places a new key into the
 * sorted list by binary search and links the bucket beside its neighbour. Emptied or removed
 * buckets are unlinked, cleared and pushed onto a stack for reuse. Every change must update all
 * three structures, _firstBucket and _count together.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	// A BucketList contains multiple buckets, each bucket is a list of values. There can be many such buckets.
	public partial class BucketList<T> : MultiDictionaryBase<int, T>
	{
		public override int Count { get { return _count; } }

		private partial class Bucket
		{
			public Bucket() { Items = new List<T>(); }

			public void Clear()
			{
				Items.Clear();
				Prev = null;
				Next = null;
			}

			public void InsertBefore(Bucket b)
			{
				Prev = b.Prev;
				Next = b;
				b.Prev = this;
				if (Prev != null)
					Prev.Next = this;
			}

			public void InsertAfter(Bucket b)
			{
				Prev = b;
				Next = b.Next;
				b.Next = this;
				if (Next != null)
					Next.Prev = this;
			}

			/// <summary>
			/// Relinks the neighbours around this bucket and then clears it, but leaves
			/// _firstBucket alone, so callers must move the head pointer first.
			/// </summary>
			public void RemoveAndClear()
			{
				if (Prev != null)
					Prev.Next = Next;
				if(Next != null)
					Next.Prev = Prev;
				Clear();
			}
		}

		public override void Clear()
		{
			var b = _firstBucket;
			while (b != null)
			{
				var temp = b;
				b = b.Next;
				temp.Clear();
				// Cleared buckets go to the reuse stack instead of being dropped.
				_recycledBuckets.Push(temp);
			}
			_sortedBucketKeys.Clear();
			_bucketsByKey.Clear();
			_firstBucket = null;
			_count = 0;
		}

		public override void Add(int bucket, T value)
		{
			if (!_bucketsByKey.TryGetValue(bucket, out var b))
			{
				b = _recycledBuckets.Count > 0 ? _recycledBuckets.Pop() : new Bucket();
				b.Key = bucket;
				_bucketsByKey.Add(bucket, b);
				// The key is new here, so BinarySearch returns the complement of the insertion
				// point; with keys [2, 5] and bucket 4 it returns ~1, giving index 1, and the
				// bucket is linked after bucket 2.
				int index = ~(_sortedBucketKeys.BinarySearch(bucket));
				_sortedBucketKeys.Insert(index, bucket);
				if (index == 0) // Insert at beggining of bucket list.
				{
					_firstBucket = b;
					// The former first bucket now sits at index 1, so the new head links in front
					// of it.
					if (_sortedBucketKeys.Count > 1)
						b.InsertBefore(_bucketsByKey[_sortedBucketKeys[1]]);
				}
				else // Insert after bucket at index - 1. Should be fine, even if index == Count, which means we want to insert at the end.
				{
					b.InsertAfter(_bucketsByKey[_sortedBucketKeys[index - 1]]);
				}
			}
			b.Items.Add(value);
			++_count;
		}

		public override bool Remove(int bucket)
		{
			if (_bucketsByKey.TryGetValue(bucket, out var b))
			{
				_sortedBucketKeys.RemoveAt(_sortedBucketKeys.BinarySearch(bucket));
				_bucketsByKey.Remove(bucket);
				// This must run before RemoveAndClear, which nulls Next.
				if (_firstBucket == b)
					_firstBucket = b.Next;
				// The whole bucket's items leave at once, so the count drops by all of them.
				_count -= b.Items.Count;
				b.RemoveAndClear();

				_recycledBuckets.Push(b);
				return true;
			}
			return false;
		}

		public override bool Remove(int bucket, T value)
		{
			// List.Remove takes out only the first equal item.
			if (_bucketsByKey.TryGetValue(bucket, out var b) && b.Items.Remove(value))
			{
				--_count;
				// Emptied buckets are dropped, so every key in the dictionary has at least one
				// value.
				if (b.Items.Count == 0)
				{
					_sortedBucketKeys.RemoveAt(_sortedBucketKeys.BinarySearch(bucket));
					_bucketsByKey.Remove(bucket);
					if (_firstBucket == b)
						_firstBucket = b.Next;
					b.RemoveAndClear();
					_recycledBuckets.Push(b);
				}
				return true;
			}
			return false;
		}

		public override bool Contains(int bucket, T value)
		{
			return _bucketsByKey.TryGetValue(bucket, out var b) && b.Items.Contains(value);
		}

		public override bool ContainsKey(int bucket)
		{
			return _bucketsByKey.ContainsKey(bucket);
		}

		public T GetNthBucketValue(int bucket, int n)
		{
			// The dictionary indexer throws KeyNotFoundException for an absent key.
			var b = _bucketsByKey[bucket];
			return b.Items[n];
		}

		public void CopyBucketItemsTo(int bucket, T[] array, int arrayIndex)
		{
			var b = _bucketsByKey[bucket];
			b.Items.CopyTo(array, arrayIndex);
		}

		public List<T> GetBucket(int bucket)
		{
			// Returns the live list, so adding or removing through it bypasses _count.
			return _bucketsByKey[bucket].Items;
		}

		public bool TryGetBucket(int bucket, out List<T> list)
		{
			bool success = _bucketsByKey.TryGetValue(bucket, out var b);
			list = success ? b.Items : null;
			return success;
		}

		protected override IEnumerator<int> EnumerateKeys()
		{
			for (int i = 0; i < _sortedBucketKeys.Count; )
			{
				int key = _sortedBucketKeys[i];
				yield return key;
				// The caller may have added or removed buckets meanwhile, so go on from the key's place in the sorted keys.
				int index = _sortedBucketKeys.BinarySearch(key);
				// A found key means resume just after it; if it was removed, ~index already points
				// at the next larger key.
				i = index >= 0 ? index + 1 : ~index;
			}
		}

		protected override bool TryEnumerateValuesForKey(int key, out IEnumerator<T> values)
		{
			if (_bucketsByKey.TryGetValue(key, out var b))
			{
				values = b.Items.GetEnumerator();
				return true;
			}
			values = null;
			return false;
		}

		protected override int CountValues(int key)
		{
			if (_bucketsByKey.TryGetValue(key, out var b))
				return b.Items.Count;
			return 0;
		}

		protected override int CountAllValues()
		{
			return _count;
		}

		public BucketList()
		{
			_sortedBucketKeys = new List<int>();
			_bucketsByKey = new Dictionary<int, Bucket>();
			_recycledBuckets = new Stack<Bucket>();
		}
	}
}
