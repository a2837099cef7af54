// Stand-in for FarseerPhysics.Settings: the global tuning values of the physics stand-in.
namespace FarseerPhysics
{
	public static class Settings
	{
		/// <summary>Whether resting bodies may stop being simulated. The stand-in never puts bodies to sleep when false.</summary>
		public static bool AllowSleep = true;

		/// <summary>Velocity solver iterations per step.</summary>
		public static int VelocityIterations = 8;

		/// <summary>Position correction iterations per step.</summary>
		public static int PositionIterations = 3;

		/// <summary>Allowed overlap before position correction starts.</summary>
		public static float LinearSlop = 0.005f;

		/// <summary>Fraction of the overlap corrected per position iteration.</summary>
		public static float Baumgarte = 0.2f;

		/// <summary>Largest distance a body may move in one step.</summary>
		public static float MaxTranslation = 1000f;

		/// <summary>Largest angle a body may turn in one step.</summary>
		public static float MaxRotation = 0.5f * Microsoft.Xna.Framework.MathHelper.Pi;
	}
}
