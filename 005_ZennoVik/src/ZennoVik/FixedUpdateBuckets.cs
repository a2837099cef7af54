/*
 * Integer order keys for fixed-update stages; UpdateBuckets reuses the Physics value.
 */
namespace ZennoVik
{
	static class FixedUpdateBuckets
	{
		public const int AddFixtures = -4;
		public const int Commands = -3;
		public const int Thrusters = -2;
		public const int Weapons = -1;
		public const int Physics = 0;
	}
}
