namespace Halfling
{
	/// <summary>
	/// Float angle constants used by <see cref="Halfling.Geometry.Angle"/>.
	/// </summary>
	public static class MathF
	{
		public const float TwoPI = (float)(System.Math.PI * 2);
		public const float DegreesToRadiansRatio = (float)(System.Math.PI / 180);
	}
}
