using System;
using System.Collections.Generic;
using Halfling.Pooling;
using System.Linq;

namespace Halfling.Collections
{
	/// <summary>
	/// A collection of buckets. Similar to an ordered dictionary, however the bucket's keys are always sorted numbers, and
	/// queries about the whole collection (such as Count) are also tracked to avoid unncessary enumerations.
	/// </summary>
	public partial class BucketList<T> : MultiDictionaryBase<int, T>
	{
		public override int Count
		{
			get { return _count; }
		}

		public override void Clear()
		{
			foreach (var bucket in _bucketsByKey.Values)
			{
				bucket.Dispose();
			}

			_sortedBucketKeys.Clear();
			_bucketsByKey.Clear();
			_count = 0;
		}

		public override void Add(int bucket, T value)
		{
			if (!_bucketsByKey.TryGetValue(bucket, out var list))
			{
				list = TempList<T>.Alloc();
				_bucketsByKey.Add(bucket, list);

				var index = ~_sortedBucketKeys.BinarySearch(bucket);
				_sortedBucketKeys.Insert(index, bucket);
			}

			list.Add(value);
			_count++;
		}

		public override bool Remove(int bucket)
		{
			if (_bucketsByKey.TryGetValue(bucket, out var list))
			{
				_sortedBucketKeys.RemoveAt(_sortedBucketKeys.BinarySearch(bucket));
				_bucketsByKey.Remove(bucket);
				_count -= list.Count;
				list.Dispose();

				return true;
			}

			return false;
		}

		public override bool Remove(int bucket, T value)
		{
			if (_bucketsByKey.TryGetValue(bucket, out var list) && list.Remove(value))
			{
				_count--;

				if (list.Count == 0)
				{
					_sortedBucketKeys.RemoveAt(_sortedBucketKeys.BinarySearch(bucket));
					_bucketsByKey.Remove(bucket);
					list.Dispose();
				}

				return true;
			}

			return false;
		}

		public override bool Contains(int bucket, T value)
		{
			return _bucketsByKey.TryGetValue(bucket, out var list) && list.Contains(value);
		}

		public override bool ContainsKey(int bucket)
		{
			return _bucketsByKey.ContainsKey(bucket);
		}

		/// <summary>
		/// List of values for this bucket. Do not cache this list.
		/// </summary>
		public List<T> GetBucket(int bucket)
		{
			return _bucketsByKey[bucket];
		}

		public bool TryGetBucket(int bucket, out List<T> list)
		{
			if (_bucketsByKey.TryGetValue(bucket, out var tempList))
			{
				list = tempList;
				return true;
			}
			else
			{
				list = null;
				return false;
			}
		}

		protected override IEnumerator<int> EnumerateKeys()
		{
			var sortedIndex = 0;
			while (sortedIndex < _sortedBucketKeys.Count)
			{
				var bucketKey = _sortedBucketKeys[sortedIndex];
				yield return bucketKey;

				if (sortedIndex >= _sortedBucketKeys.Count || bucketKey != _sortedBucketKeys[sortedIndex])
				{
					// Somebody removed an item while we enumerated, so we can't trust the index.
					var result = _sortedBucketKeys.BinarySearch(bucketKey);
					if (result >= 0)
						sortedIndex = result + 1; // Found the index, and it already moved to the next item so we counted this one.
					else
						sortedIndex = ~result; // Not found, use index of where it should be which is also the next element.
				}
				else
					sortedIndex++;
			}
		}

		protected override bool TryEnumerateValuesForKey(int key, out IEnumerator<T> values)
		{
			if (_bucketsByKey.TryGetValue(key, out var list))
			{
				values = list.GetEnumerator();
				return true;
			}

			values = null;
			return false;
		}

		protected override int CountValues(int key)
		{
			if (_bucketsByKey.TryGetValue(key, out var list))
				return list.Count;
			
			return 0;
		}

		protected override int CountAllValues()
		{
			return _count;
		}

		public BucketList()
		{
			_sortedBucketKeys = new List<int>();
			_bucketsByKey = new Dictionary<int, TempList<T>>();
		}
	}
}
