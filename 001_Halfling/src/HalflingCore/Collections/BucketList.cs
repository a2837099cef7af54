using Halfling.Pooling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Halfling.Collections
{
    /// <summary>
    /// A multidictionary mapping buckets (integer identifiers) to lists containing
    /// any number of values.
    /// </summary>
    public partial class BucketList<T> : MultiDictionaryBase<int, T>
    {
        private List<int> _sortedBucketKeys;
        private Dictionary<int, TempList<T>> _bucketsByKey;

        public override int Count => _count;


        /// <inheritdoc/>
        public override void Clear()
        {
            foreach (var bucket in _bucketsByKey.Values)
                bucket.Dispose();

            _sortedBucketKeys.Clear();
            _bucketsByKey.Clear();
            _count = 0;
        }


        /// <inheritdoc/>
        public override void Add(int bucket, T value)
        {
            if (!_bucketsByKey.TryGetValue(bucket, out var list))
            {
                list = TempList<T>.Alloc();
                _bucketsByKey.Add(bucket, list);

                var idx = ~_sortedBucketKeys.BinarySearch(bucket);
                Debug.Assert(idx >= 0 && idx <= _sortedBucketKeys.Count);
                _sortedBucketKeys.Insert(idx, bucket);
            }

            list.Add(value);
            _count++;

            Debug.Assert(_sortedBucketKeys.Count == _bucketsByKey.Count, $"{_sortedBucketKeys.Count}, {_bucketsByKey.Count}");
        }

        /// <summary>
        /// Remove all items in a bucket.
        /// </summary>
        /// <param name="bucket">The bucket to remove the values from.</param>
        /// <returns>Whether the bucket existed and items were removed.</returns>
        /// <remarks>
        /// If the bucket was not already existing then it will not be created.
        /// </remarks>
        public override bool Remove(int bucket)
        {
            if (_bucketsByKey.TryGetValue(bucket, out var list))
            {
                _sortedBucketKeys.RemoveAt(_sortedBucketKeys.BinarySearch(bucket));
                _bucketsByKey.Remove(bucket);
                _count -= list.Count;
                list.Dispose();

                Debug.Assert(_sortedBucketKeys.Count == _bucketsByKey.Count);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <inheritdoc/>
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

                Debug.Assert(_sortedBucketKeys.Count == _bucketsByKey.Count);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Query whether a bucket contains a given value.
        /// </summary>
        /// <param name="bucket">The bucket to query.</param>
        /// <param name="value">The value to check for. May be <c>null</c>.</param>
        /// <returns>Whether the bucket contains the given value.</returns>
        /// <remarks>
        /// This is more efficient than querying the bucket directly using <see cref="GetBucket(int)"/>,
        /// and then using <see cref="List{T}.Contains(T)"/>.
        /// </remarks>
        public override bool Contains(int bucket, T value)
        {
            return _bucketsByKey.TryGetValue(bucket, out var list) && list.Contains(value);
        }

        /// <summary>
        /// Query whether a bucket exists.
        /// </summary>
        /// <param name="bucket">The bucket to check.</param>
        /// <returns>Whether the bucket is existing and contains values.</returns>
        /// <remarks>
        /// This is more efficient than querying the bucket directly using <see cref="TryGetBucket(int, out List{T})"/>,
        /// and then checking the flag.
        /// </remarks>
        public override bool ContainsKey(int bucket)
        {
            return _bucketsByKey.ContainsKey(bucket);
        }

        /// <summary>
        /// Get the values contained in a bucket.
        /// </summary>
        /// <param name="bucket">The bucket.</param>
        /// <returns>The list containing the values.</returns>
        /// <exception cref="KeyNotFoundException">
        /// If the bucket does not exist.
        /// </exception>
        /// <remarks>
        /// Note that this list should not be modified or stored for long. Instead it is
        /// the list temporarily pooled by the collection. To store the results use
        /// <see cref="List{T}.ToArray"/>.
        /// </remarks>
        public List<T> GetBucket(int bucket)
        {
            return _bucketsByKey[bucket];
        }
        /// <summary>
        /// Get the values contained in a bucket.
        /// </summary>
        /// <param name="bucket">The bucket.</param>
        /// <param name="list">The list containing the values.</param>
        public bool TryGetBucket(int bucket, out List<T> list)
        {
            if (_bucketsByKey.TryGetValue(bucket, out var innerList))
            {
                list = innerList;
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
            Debug.Assert(_sortedBucketKeys.Count == _bucketsByKey.Count);

            for (int i = 0; i < _sortedBucketKeys.Count;)
            {
                var bucketKey = _sortedBucketKeys[i];
                yield return bucketKey;

                // The user might have removed or added items from the collection. If we know
                // then we can do a more efficient enumeration.
                if (i < _sortedBucketKeys.Count && bucketKey == _sortedBucketKeys[i])
                {
                    ++i;
                }
                else
                {
                    var idx = _sortedBucketKeys.BinarySearch(bucketKey);
                    if (idx >= 0)
                        i = idx + 1;
                    else
                        i = ~idx;
                }
            }
        }

        protected override bool TryEnumerateValuesForKey(int key, out IEnumerator<T> values)
        {
            if (_bucketsByKey.TryGetValue(key, out var list))
            {
                values = list.GetEnumerator();
                return true;
            }
            else
            {
                values = null;
                return false;
            }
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
