namespace Halfling
{
	/// <summary>
	/// Float constants for angles in radians.
	/// </summary>
	public static class MathHelper
	{
		public const float Pi = (float)System.Math.PI;
		public const float TwoPi = (float)(System.Math.PI * 2);
		public const float HalfPi = (float)(System.Math.PI / 2);
		public const float PiOver2 = (float)(System.Math.PI / 2);
		public const float PiOver4 = (float)(System.Math.PI / 4);
	}
}
