/*
 * Checks the random tools of Halfling.Random and Halfling.Generation against fixed seeds:
 * FastRand's inclusive integer range and repeatability, RouletteWheel's weighting, including a
 * draw at the top of its total, and what an order-1 MarkovChain returns after learning one
 * two-word sentence.
 */
using System;
using System.Collections.Generic;
using Halfling.Generation;
using Halfling.Random;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class RandomRuleTests
	{
		[Fact]
		public void IntegersStayWithinInclusiveBoundsAndTheSameSeedRepeats()
		{
			var a = new FastRand(42);
			var b = new FastRand(42);
			bool sawLow = false, sawHigh = false;
			// 2000 draws over seven values make it near certain that both ends appear, which shows
			// the upper bound is inclusive.
			for (int i = 0; i < 2000; i++)
			{
				int value = a.Int32(-3, 3);
				Assert.InRange(value, -3, 3);
				Assert.Equal(value, b.Int32(-3, 3));
				sawLow |= value == -3;
				sawHigh |= value == 3;
			}
			Assert.True(sawLow && sawHigh);
			Assert.Throws<ArgumentOutOfRangeException>(() => a.Int32(5, 4));
		}

		[Fact]
		public void RouletteWheelPicksByWeightAndSkipsWeightlessObjects()
		{
			var wheel = new RouletteWheel<string>();
			Assert.Throws<InvalidOperationException>(() => wheel.PickRandom(new FastRand(1)));

			wheel.Add("never", 0f);
			wheel.Add("rare", 1f);
			wheel.Add("common", 9f);
			// The zero-weight object is not counted.
			Assert.Equal(2, wheel.Count);

			var rand = new FastRand(7);
			int common = 0;
			for (int i = 0; i < 1000; i++)
			{
				string picked = wheel.PickRandom(rand).Object;
				Assert.NotEqual("never", picked);
				if (picked == "common")
					common++;
			}
			// Weight 9 of a total of 10 gives about 900 of 1000 picks; the range allows for
			// chance.
			Assert.InRange(common, 850, 950);
		}

		private class TopRand : Rand
		{
			/// <summary>
			/// Each draw returns its largest value, so a pick lands at the very top of the wheel's
			/// total.
			/// </summary>
			public override ulong UInt64() => ulong.MaxValue;
			public override float Single() => 1f;
		}

		[Fact]
		public void RouletteWheelDrawAtTheTopOfARoundedTotalPicksTheLastObject()
		{
			// 0.1f + 0.2f rounds above the weights it sums, so a draw of the whole total outruns the last weight.
			var wheel = new RouletteWheel<string>();
			wheel.Add("a", 0.1f);
			wheel.Add("b", 0.2f);

			Assert.Equal("b", wheel.PickRandom(new TopRand()).Object);
		}

		[Fact]
		public void AMarkovChainOfWordsLearnsASentenceAndItsEnd()
		{
			var chain = new MarkovChain<string>(1);
			chain.Learn((IReadOnlyList<string>)new[] { "ships", "fly" });

			var rand = new FastRand(5);
			Assert.Equal("ships", chain.GetNextValue((IReadOnlyList<string>)new string[0], rand));
			Assert.Equal("fly", chain.GetNextValue((IReadOnlyList<string>)new[] { "ships" }, rand));
			// Past the learned end, default(string), the chain answers null.
			Assert.Null(chain.GetNextValue((IReadOnlyList<string>)new[] { "ships", "fly" }, rand));
		}
	}
}
