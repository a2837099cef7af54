namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// The four part rotations as the ints that parts and ship generators use (quarter turns clockwise from up).
	/// </summary>
	public static class Rotation
	{
		#region Constants
		public const int None = 0;
		public const int Right = 1;
		public const int Down = 2;
		public const int Left = 3;
		#endregion
	}
}
