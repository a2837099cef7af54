/*
 * Tests of FloatLookupTable: interpolated and plain lookups over a mapped range, clamping outside
 * that range, and the constructor's argument checks.
 */
using System;
using Halfling.Performance;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class LookupTableTests
	{
		[Fact]
		public void LookupLerpBlendsNeighbouringEntriesAndClampsAtTheEnds()
		{
			// 11 entries over [0, 10]; the map function gets the normalized position 0..1.
			var table = new FloatLookupTable(0f, 10f, 11, t => t * t);

			// 5 lies halfway along [0, 10], so the map gets 0.5 and returns 0.25.
			Assert.Equal(0.25f, table.LookupLerp(5f), 4);
			// 2.5 falls midway between entries 2 and 3 (positions 0.2 and 0.3), so the result is
			// the mean of 0.04 and 0.09.
			Assert.Equal((0.04f + 0.09f) / 2f, table.LookupLerp(2.5f), 4);
			Assert.Equal(0f, table.LookupLerp(-3f));
			Assert.Equal(1f, table.LookupLerp(12f));
			Assert.Equal(1f, table.Lookup(100f));
		}

		[Fact]
		public void ATableNeedsAtLeastOneEntryAndAMapFunction()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => new FloatLookupTable(0f, 1f, 0));
			Assert.Throws<ArgumentNullException>(() => new FloatLookupTable(0f, 1f, 4, null));
		}
	}
}
