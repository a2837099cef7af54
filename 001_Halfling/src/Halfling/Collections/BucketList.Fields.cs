using System.Collections.Generic;

namespace Halfling.Collections
{
	public partial class BucketList<T>
	{
		/// <summary>
		/// The number of values in all buckets.
		/// </summary>
		private int _count;

		/// <summary>
		/// The bucket with the lowest key (the head of the bucket chain), or null when empty.
		/// </summary>
		private Bucket _firstBucket;

		private readonly Dictionary<int, Bucket> _bucketsByKey;

		/// <summary>
		/// The keys of the non-empty buckets, ascending.
		/// </summary>
		private readonly List<int> _sortedBucketKeys;

		/// <summary>
		/// Emptied buckets kept for reuse.
		/// </summary>
		private readonly Stack<Bucket> _recycledBuckets;

		private partial class Bucket
		{
			public int Key;
			public List<T> Items;
			public Bucket Prev;
			public Bucket Next;
		}
	}
}
