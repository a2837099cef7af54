namespace Halfling.Geometry
{
	public partial struct Angle
	{
		/// <summary>
		/// A full turn in radians.
		/// </summary>
		public const float TwoPi = (float)(System.Math.PI * 2);
	}
}
