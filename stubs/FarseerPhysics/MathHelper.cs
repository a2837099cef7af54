// Stand-in for Microsoft.Xna.Framework.MathHelper (XNA/MonoGame): the constants and helpers that are used.
using System;

namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = (float)(Math.PI * 2);
		public const float HalfPi = (float)(Math.PI / 2);
		public const float PiOver2 = (float)(Math.PI / 2);
		public const float PiOver4 = (float)(Math.PI / 4);

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float ToRadians(float degrees)
		{
			return degrees * (Pi / 180f);
		}

		public static float ToDegrees(float radians)
		{
			return radians * (180f / Pi);
		}

		/// <summary>
		/// Wraps an angle into the range (-Pi, Pi].
		/// </summary>
		public static float WrapAngle(float angle)
		{
			angle = (float)Math.IEEERemainder(angle, TwoPi);
			if (angle <= -Pi) angle += TwoPi;
			else if (angle > Pi) angle -= TwoPi;
			return angle;
		}
	}
}
