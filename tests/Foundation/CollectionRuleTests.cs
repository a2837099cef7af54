/*
 * Checks rules of the Halfling collections and the ObjectBits serializer that the game relies on:
 * heap order in MinQueue, key order in BucketList, clearing in FastClearArray, rectangular copies
 * between unmanaged 2D arrays, index reporting in a subrange FindIndex, serializer round trips
 * through nodes and through bytes, and exception passing from ThreadedTaskQueue. Each test builds
 * its own containers, so tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.ObjectBits;
using Halfling.Performance;
using Halfling.Serialization.ObjectBits;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class CollectionRuleTests
	{
		[Fact]
		public void MinQueueHandsOutTheSmallestFirstAndRefusesWhenEmpty()
		{
			// The constructor takes the unordered items, and the enqueued 0 becomes the new
			// smallest, so it must come out first.
			var queue = new MinQueue<int>(new[] { 5, 1, 4, 2, 3 });
			queue.Enqueue(0);

			var order = new List<int>();
			while (queue.Count > 0)
				order.Add(queue.Dequeue());

			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, order);
			// Once empty, Dequeue throws rather than returning a default value.
			Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
		}

		[Fact]
		public void MinQueueStillHandsOutTheSmallestFirstAfterRemovingAnInnerItem()
		{
			var queue = new MinQueue<int>(new[] { 1, 4, 2, 5, 6, 7, 3 });
			// The removed 5 is neither the first nor the last item given, so the queue must
			// restore its order around the gap.
			Assert.True(queue.Remove(5));

			var order = new List<int>();
			while (queue.Count > 0)
				order.Add(queue.Dequeue());

			Assert.Equal(new[] { 1, 2, 3, 4, 6, 7 }, order);
		}

		[Fact]
		public void BucketListKeepsItsBucketsInKeyOrder()
		{
			var buckets = new BucketList<string>();
			buckets.Add(5, "e");
			buckets.Add(1, "a");
			buckets.Add(3, "c1");
			buckets.Add(3, "c2");

			// Keys come out ascending, although they were added as 5, 1, 3; Count counts items, so
			// key 3 with two items gives 4.
			Assert.Equal(new[] { 1, 3, 5 }, buckets.Keys.ToArray());
			Assert.Equal(4, buckets.Count);

			Assert.True(buckets.Remove(3, "c1"));
			// Key 3 stays while c2 is still in its bucket; only removing the bucket's last item
			// drops the key.
			Assert.Equal(new[] { 1, 3, 5 }, buckets.Keys.ToArray());

			Assert.True(buckets.Remove(3, "c2"));
			Assert.Equal(new[] { 1, 5 }, buckets.Keys.ToArray());
			Assert.Equal(2, buckets.Count);
			// Remove with just a key returns false once the key is gone.
			Assert.False(buckets.Remove(3));
		}

		[Fact]
		public void ClearingAFastClearArrayMakesEveryValueReadAsDefault()
		{
			var array = new FastClearArray<int>(new[] { 7, 8, 9 });

			array.Clear();
			// After Clear every slot reads as default, so only the slot written afterwards holds a
			// value.
			array[1] = 42;

			Assert.Equal(new[] { 0, 42, 0 }, array.ToArray());
		}

		[Fact]
		public void RectangularCopyBetweenUnmanagedArraysKeepsTheXOffsets()
		{
			using (var source = new UnmanagedFast2DArray<int>(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, false))
			using (var dest = new UnmanagedFast2DArray<int>(new int[2, 3], false))
			{
				// The values 2 and 3 from the first row of source end up in the second row of
				// dest, still in the last two columns; everything else in dest stays 0.
				dest.CopyFrom(source, 1, 0, 1, 1, 2, 1);

				Assert.Equal(new[,] { { 0, 0, 0 }, { 0, 2, 3 } }, dest.ToSlowArray(false));
			}
		}

		[Fact]
		public void FindIndexInASubrangeReportsTheIndexInTheWholeList()
		{
			IList<int> list = new List<int> { 4, 9, 4, 9, 4 };

			// Searching from index 2 over three items covers indices 2 to 4; the 9 there is
			// reported as 3, its index in the whole list, not 1.
			Assert.Equal(3, list.FindIndex(2, 3, x => x == 9));
			// A one-item range at index 2 holds only a 4, so nothing matches.
			Assert.Equal(-1, list.FindIndex(2, 1, x => x == 9));
			// Start 3 plus count 5 runs past the list's five items and throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => list.FindIndex(3, 5, x => x == 9));
		}

		[Fact]
		public void AFast2DArrayReadsBackTheContentItWrote()
		{
			var written = new Fast2DArray<int>(3, 2);
			for (int y = 0; y < 2; y++)
				for (int x = 0; x < 3; x++)
					written[x, y] = 10 * y + x;
			var s = new ObjectBitsSerializer();
			var node = new OBNode();
			s.Write(node, written);

			var read = new Fast2DArray<int>(3, 2);
			// ReadContent fills an array that already exists with the same 3 by 2 size.
			s.ReadContent(node, read);

			// Enumeration goes x fastest, row by row, giving 0, 1, 2 and then 10, 11, 12.
			Assert.Equal(new[] { 0, 1, 2, 10, 11, 12 }, read);
		}

		[Fact]
		public void AListWithANullItemReadsBackFromItsBytes()
		{
			var s = new ObjectBitsSerializer();
			var node = new OBNode();
			s.Write(node, new List<string> { "a", null });
			var stream = new System.IO.MemoryStream();
			// The node is written to bytes and a new node is parsed from them, so the null item
			// must survive the byte form, not only the in-memory node.
			node.WriteTo(stream);
			stream.Position = 0;

			Assert.Equal(new List<string> { "a", null }, s.Read<List<string>>(new OBNode(stream)));
		}

		[Fact]
		public void AFailingQueuedTaskCarriesTheActionsOwnException()
		{
			var queue = new ThreadedTaskQueue(1);
			try
			{
				var task = queue.Run(q => { throw new InvalidOperationException("boom"); });
				// Wait wraps the failure in AggregateException; its inner exception must be the
				// one the action threw.
				var e = Assert.Throws<AggregateException>(() => task.Wait(5000));
				Assert.IsType<InvalidOperationException>(e.InnerException);
			}
			finally { queue.Dispose(false, true); }
		}
	}
}
