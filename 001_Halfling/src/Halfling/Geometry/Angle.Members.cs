namespace Halfling.Geometry
{
	public partial struct Angle
	{
		/// <summary>
		/// A full turn in radians.
		/// </summary>
		public const float TwoPi = (float)(System.Math.PI * 2);

		/// <summary>
		/// A half turn.
		/// </summary>
		public static readonly Angle OneEighty = new Angle(Mathx.PIf);
	}
}
