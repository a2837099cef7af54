namespace ZennoVik.Meta.GlobalRules
{
	/// <summary>
	/// Angle constants for the quarter-turn rotations of parts.
	/// </summary>
	internal static class DirHelper
	{
		/// <summary>Radians in a quarter turn (90 degrees).</summary>
		public const float Deg90ToRad = (float)(System.Math.PI / 2);
	}
}
