/*
 * Integer keys that order render stages from Background (-40) to Gui (70). The effect keys come in
 * three groups of three: below ShipsLower, between Armaments and ShipsUpper, and between
 * ShipsUpper and ShieldsUpper.
 */
namespace ZennoVik
{
	static class RenderBuckets
	{
		public const int Background = -40;
		public const int Grid = -30;
		public const int Debris = -20;
		public const int Underlays = -10;
		public const int CullShips = 0;
		public const int EffectsLower1 = 4;
		public const int EffectsLower2 = 5;
		public const int EffectsLower3 = 6;
		public const int ShipsLower = 10;
		public const int Armaments = 20;
		public const int EffectsMiddle1 = 29;
		public const int EffectsMiddle2 = 30;
		public const int EffectsMiddle3 = 31;
		public const int ShipsUpper = 40;
		public const int EffectsUpper1 = 45;
		public const int EffectsUpper2 = 45;
		public const int EffectsUpper3 = 46;
		public const int ShieldsUpper = 50;
		public const int Overlays = 60;
		public const int Gui = 70;
	}
}
