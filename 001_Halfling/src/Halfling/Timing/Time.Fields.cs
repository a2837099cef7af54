/*
 * Stores a Time's whole value in one readonly double field.
 */
using Halfling.Serialization;

namespace Halfling.Timing
{
	public partial struct Time
	{
		[Serial(Alias = "")]
		private readonly double _seconds;
	}
}
