/*
 * Tests ReversibleDictionary's reverse lookup from a value to its keys: reassigning a key moves it
 * between values, RemoveValue drops every key that maps to a value, and removing a pair checks the
 * value.
 */
using System;
using System.Collections.Generic;
using Halfling.Collections;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class ReversibleDictionaryTests
	{
		[Fact]
		public void ReassigningAKeyMovesItToTheNewValue()
		{
			var dict = new ReversibleDictionary<string, int>();
			dict.Add("a", 1);
			dict.Add("b", 1);

			// The indexer takes "a" out of value 1's key set before it adds "a" under 2.
			dict["a"] = 2;

			Assert.Equal(new[] { "b" }, dict.GetKeys(1));
			Assert.Equal(new[] { "a" }, dict.GetKeys(2));

			dict["b"] = 2;

			// Once both keys have moved, value 1 has no keys left and no longer counts as present.
			Assert.False(dict.ContainsValue(1));
			Assert.Equal(2, dict.GetKeys(2).Count);
		}

		[Fact]
		public void RemoveValueDropsEveryKeyThatMapsToIt()
		{
			var dict = new ReversibleDictionary<string, int> { { "a", 1 }, { "b", 1 }, { "c", 2 } };

			Assert.True(dict.RemoveValue(1));

			Assert.False(dict.ContainsKey("a"));
			Assert.False(dict.ContainsKey("b"));
			Assert.True(dict.ContainsKey("c"));
			Assert.Single(dict);
			// A second removal finds nothing and returns false.
			Assert.False(dict.RemoveValue(1));
		}

		[Fact]
		public void RemovingAPairWhoseValueDoesNotMatchThrows()
		{
			var dict = new ReversibleDictionary<string, int> { { "a", 1 } };
			ICollection<KeyValuePair<string, int>> pairs = dict;

			// A pair whose key exists but whose value differs throws instead of returning false,
			// and the entry stays; a pair with an absent key just returns false.
			Assert.Throws<InvalidOperationException>(() => pairs.Remove(new KeyValuePair<string, int>("a", 2)));
			Assert.True(dict.ContainsKey("a"));
			Assert.False(pairs.Remove(new KeyValuePair<string, int>("z", 1)));
		}
	}
}
