using Halfling.Geometry;

namespace Halfling.Random
{
	public abstract partial class Rand
	{
		#region Direction Ranges

		/// <summary>
		/// Generates a Direction between range.Min and range.Max, going the positive way round from Min (so a range
		/// may cross the -pi/pi seam). A range whose ends are the same direction gives that direction.
		/// </summary>
		public Direction Direction(Range<Direction> range)
		{
			float width = Mathx.Wrap((float)range.Max - (float)range.Min, 0f, Geometry.Angle.TwoPi);
			return Direction(new Arc(range.Min, width));
		}

		#endregion
	}
}
