/*
 * Integer keys that order per-frame update stages, from ship splitting at -6 to screen shake at
 * 31. Physics is taken from FixedUpdateBuckets so the two always match, while AddFixtures matches
 * its fixed-update counterpart only by repeating -4.
 */
namespace ZennoVik
{
	static class UpdateBuckets
	{
		public const int SplitShips = -6;
		public const int BlueprintContiguity = -5;
		public const int AddFixtures = -4;
		public const int ShipAI = -3;
		public const int Weapons = -2;
		public const int BlueprintPartsAndDoors = -1;
		public const int Parts = 0;
		public const int Physics = FixedUpdateBuckets.Physics;
		public const int ResetPathfinding = 7;
		public const int PathContiguity = 8;
		public const int Jobs = 9;
		public const int Crew = 10;
		public const int UploadCrewQuads = 11;
		public const int EffectPositionUpdate = 18; //position effects before rendering
		public const int Effects = 19;
		public const int ParticleUpdate = 20;
		public const int ParticleSpawn = 21;
		public const int ParticleRender = 22;
		public const int ViewController = 30;
		public const int ScreenShakeController = 31;
	}
}
