/*
 * Tests the range events of ListDataSource and its optional index tracking. Batch operations
 * report contiguous ranges rather than single items. A list created with tracking keeps IndexOf
 * correct across inserts and removals, and it refuses an item it already holds.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui.Components.DataBinding;
using Xunit;

namespace Halfling.Tests.Gui
{
	public class ListDataSourceTests
	{
		[Fact]
		public void AddRangeRaisesOneRangeAtTheEnd()
		{
			var list = new ListDataSource<int>(new[] { 1, 2 }, false);
			var added = new List<DataRangeEventArgs>();
			list.DataRangeAdded += (s, e) => added.Add(e);

			list.AddRange(new[] { 3, 4, 5 });

			Assert.Equal(5, list.Count);
			Assert.Single(added);
			// The items are appended after the two existing ones, so one range is reported from
			// index 2 with length 3.
			Assert.Equal(2, added[0].StartIndex);
			Assert.Equal(3, added[0].Count);
		}

		[Fact]
		public void RemoveAllRemovesEachRunAsOneRangeFromTheBack()
		{
			var list = new ListDataSource<int>(new[] { 1, 0, 0, 2, 0 }, false);
			var removing = new List<DataRangeEventArgs>();
			list.DataRangeRemoving += (s, e) => removing.Add(e);

			int removed = list.RemoveAll(i => i == 0);

			Assert.Equal(3, removed);
			Assert.Equal(new[] { 1, 2 }, new List<int>(list));
			Assert.Equal(2, removing.Count);
			// The zeros at 1, 2 and 4 form two runs. The last run (index 4, length 1) is reported
			// first, then (index 1, length 2), so each index is still valid when its event fires.
			Assert.Equal(4, removing[0].StartIndex);
			Assert.Equal(1, removing[0].Count);
			Assert.Equal(1, removing[1].StartIndex);
			Assert.Equal(2, removing[1].Count);
		}

		[Fact]
		public void TrackedIndicesFollowInsertAndRemove()
		{
			var list = new ListDataSource<string>(trackIndices: true);
			list.AddRange(new[] { "a", "b", "c" });
			list.Insert(0, "z");
			list.Remove("b");

			Assert.Equal(0, list.IndexOf("z"));
			// After the Insert the order is z, a, b, c; removing b leaves z, a, c.
			Assert.Equal(2, list.IndexOf("c"));
			Assert.False(list.Contains("b"));
		}

		[Fact]
		public void TrackedListRejectsARepeatedItem()
		{
			var list = new ListDataSource<string>(new[] { "a" }, true);

			Assert.Throws<ArgumentException>(() => list.Add("a"));
			// The failed Add leaves the list unchanged.
			Assert.Equal(1, list.Count);
		}
	}
}
