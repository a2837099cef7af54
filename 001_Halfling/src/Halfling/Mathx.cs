using System;
using System.Runtime.CompilerServices;

namespace Halfling
{
	/// <summary>
	/// Math helpers for floats, doubles and ints (and extension forms of the common ones).
	/// </summary>
	public static class Mathx
	{
		#region Constants

		/// <summary>
		/// Pi as a float.
		/// </summary>
		public const float PIf = (float)Math.PI;
		/// <summary>
		/// Two times pi as a float.
		/// </summary>
		public const float TwoPi = (float)(Math.PI * 2);
		/// <summary>
		/// Half of pi as a float.
		/// </summary>
		public const float HalfPi = (float)(Math.PI / 2);

		#endregion

		#region Min / Max / Abs / Sign

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Min(float a, float b) { return a < b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Min(double a, double b) { return a < b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Min(int a, int b) { return a < b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Min(long a, long b) { return a < b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Min(uint a, uint b) { return a < b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Min(ulong a, ulong b) { return a < b ? a : b; }
		public static byte Min(byte a, byte b) { return a < b ? a : b; }
		public static sbyte Min(sbyte a, sbyte b) { return a < b ? a : b; }
		public static short Min(short a, short b) { return a < b ? a : b; }
		public static ushort Min(ushort a, ushort b) { return a < b ? a : b; }
		public static decimal Min(decimal a, decimal b) { return a < b ? a : b; }
		public static float Min(float a, float b, float c) { return Min(Min(a, b), c); }
		public static int Min(int a, int b, int c) { return Min(Min(a, b), c); }
		public static float Min(float a, float b, float c, float d) { return Min(Min(a, b), Min(c, d)); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Max(float a, float b) { return a > b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Max(double a, double b) { return a > b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Max(int a, int b) { return a > b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Max(long a, long b) { return a > b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Max(uint a, uint b) { return a > b ? a : b; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Max(ulong a, ulong b) { return a > b ? a : b; }
		public static byte Max(byte a, byte b) { return a > b ? a : b; }
		public static sbyte Max(sbyte a, sbyte b) { return a > b ? a : b; }
		public static short Max(short a, short b) { return a > b ? a : b; }
		public static ushort Max(ushort a, ushort b) { return a > b ? a : b; }
		public static decimal Max(decimal a, decimal b) { return a > b ? a : b; }
		public static float Max(float a, float b, float c) { return Max(Max(a, b), c); }
		public static int Max(int a, int b, int c) { return Max(Max(a, b), c); }
		public static float Max(float a, float b, float c, float d) { return Max(Max(a, b), Max(c, d)); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Abs(this float v) { return v < 0 ? -v : v; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Abs(this double v) { return v < 0 ? -v : v; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Abs(this int v) { return v < 0 ? -v : v; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Abs(this long v) { return v < 0 ? -v : v; }

		public static sbyte Abs(this sbyte v) { return v < 0 ? (sbyte)-v : v; }
		public static short Abs(this short v) { return v < 0 ? (short)-v : v; }
		public static decimal Abs(this decimal v) { return v < 0 ? -v : v; }

		/// <summary>
		/// -1, 0 or 1 by the sign of <paramref name="v"/> (0 for NaN).
		/// </summary>
		public static int Sign(this float v) { return v > 0 ? 1 : (v < 0 ? -1 : 0); }
		public static int Sign(this double v) { return v > 0 ? 1 : (v < 0 ? -1 : 0); }
		public static int Sign(this int v) { return v > 0 ? 1 : (v < 0 ? -1 : 0); }

		#endregion

		#region Rounding / Powers

		public static float Floor(float v) { return (float)Math.Floor(v); }
		public static double Floor(double v) { return Math.Floor(v); }
		public static float Ceiling(float v) { return (float)Math.Ceiling(v); }
		public static double Ceiling(double v) { return Math.Ceiling(v); }
		public static float Round(float v) { return (float)Math.Round(v); }
		public static double Round(double v) { return Math.Round(v); }
		public static float Sqrt(float v) { return (float)Math.Sqrt(v); }
		public static double Sqrt(double v) { return Math.Sqrt(v); }
		public static float Pow(float x, float y) { return (float)Math.Pow(x, y); }
		public static double Pow(double x, double y) { return Math.Pow(x, y); }
		public static float Sin(float radians) { return (float)Math.Sin(radians); }
		public static double Sin(double radians) { return Math.Sin(radians); }
		public static float Cos(float radians) { return (float)Math.Cos(radians); }
		public static double Cos(double radians) { return Math.Cos(radians); }

		/// <summary>
		/// The base-2 logarithm of <paramref name="v"/>.
		/// </summary>
		public static float Log2(float v) { return (float)(Math.Log(v) / Math.Log(2)); }

		/// <summary>
		/// Whether <paramref name="v"/> is a positive power of two.
		/// </summary>
		public static bool IsPowerOf2(int v) { return v > 0 && (v & (v - 1)) == 0; }

		/// <summary>
		/// The smallest power of two that is at least <paramref name="v"/> (1 for values below 1).
		/// </summary>
		public static int Pow2Ceiling(int v)
		{
			if (v <= 1)
				return 1;
			v--;
			v |= v >> 1;
			v |= v >> 2;
			v |= v >> 4;
			v |= v >> 8;
			v |= v >> 16;
			return v + 1;
		}

		/// <summary>
		/// Whether <paramref name="v"/> is neither infinite nor NaN.
		/// </summary>
		public static bool IsFinite(this float v) { return !float.IsNaN(v) && !float.IsInfinity(v); }
		public static bool IsFinite(this double v) { return !double.IsNaN(v) && !double.IsInfinity(v); }

		#endregion

		#region Clamping / Wrapping

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Clamp(this float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Clamp(this double v, double min, double max) { return v < min ? min : (v > max ? max : v); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Clamp(this int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Clamp(this long v, long min, long max) { return v < min ? min : (v > max ? max : v); }

		/// <summary>
		/// Clamps <paramref name="v"/> to [0, 1].
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Clamp01(this float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
		public static double Clamp01(this double v) { return v < 0.0 ? 0.0 : (v > 1.0 ? 1.0 : v); }

		/// <summary>
		/// Wraps <paramref name="v"/> into the half-open range [min, max).
		/// </summary>
		public static float Wrap(float v, float min, float max)
		{
			float range = max - min;
			if (range <= 0f)
				return min;
			float r = (v - min) % range;
			if (r < 0f)
				r += range;
			return min + r;
		}

		/// <summary>
		/// Wraps <paramref name="v"/> into the half-open range [min, max).
		/// </summary>
		public static double Wrap(double v, double min, double max)
		{
			double range = max - min;
			if (range <= 0.0)
				return min;
			double r = (v - min) % range;
			if (r < 0.0)
				r += range;
			return min + r;
		}

		/// <summary>
		/// Wraps <paramref name="v"/> into the inclusive integer range [min, max].
		/// </summary>
		public static int Wrap(int v, int min, int max)
		{
			int range = max - min + 1;
			if (range <= 0)
				return min;
			int r = (v - min) % range;
			if (r < 0)
				r += range;
			return min + r;
		}

		/// <summary>
		/// Loops <paramref name="v"/> through [min, max) (the same as <see cref="Wrap(float, float, float)"/>).
		/// </summary>
		public static float Loop(float v, float min, float max) { return Wrap(v, min, max); }

		/// <summary>
		/// Bounces <paramref name="v"/> back and forth between min and max.
		/// </summary>
		public static float PingPong(float v, float min, float max)
		{
			float range = max - min;
			if (range <= 0f)
				return min;
			float r = Wrap(v - min, 0f, range * 2f);
			return r <= range ? min + r : min + range * 2f - r;
		}

		/// <summary>
		/// Bounces <paramref name="v"/> back and forth between min and max (both inclusive).
		/// </summary>
		public static int PingPong(int v, int min, int max)
		{
			int range = max - min;
			if (range <= 0)
				return min;
			int period = range * 2;
			int r = (v - min) % period;
			if (r < 0)
				r += period;
			return r <= range ? min + r : min + period - r;
		}

		#endregion

		#region Interpolation

		/// <summary>
		/// Interpolates linearly from <paramref name="from"/> to <paramref name="to"/>; <paramref name="t"/> is clamped to [0, 1].
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Lerp(float from, float to, float t)
		{
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
			return from + (to - from) * t;
		}

		/// <summary>
		/// Interpolates linearly from <paramref name="from"/> to <paramref name="to"/>; <paramref name="t"/> is clamped to [0, 1].
		/// </summary>
		public static double Lerp(double from, double to, double t)
		{
			t = t < 0.0 ? 0.0 : (t > 1.0 ? 1.0 : t);
			return from + (to - from) * t;
		}

		/// <summary>
		/// Where <paramref name="value"/> lies between <paramref name="from"/> and <paramref name="to"/>, clamped to [0, 1].
		/// Returns 0 when from equals to.
		/// </summary>
		public static float InverseLerp(float from, float to, float value)
		{
			if (from == to)
				return 0f;
			return Clamp01((value - from) / (to - from));
		}

		/// <summary>
		/// Where <paramref name="value"/> lies between <paramref name="from"/> and <paramref name="to"/>, clamped to [0, 1].
		/// </summary>
		public static double InverseLerp(double from, double to, double value)
		{
			if (from == to)
				return 0.0;
			return Clamp01((value - from) / (to - from));
		}

		/// <summary>
		/// Interpolates with a quadratic ease-in curve (slow start).
		/// </summary>
		public static float EaseIn(float from, float to, float t)
		{
			t = Clamp01(t);
			return from + (to - from) * t * t;
		}

		/// <summary>
		/// Interpolates with a quadratic ease-out curve (slow end).
		/// </summary>
		public static float EaseOut(float from, float to, float t)
		{
			t = Clamp01(t);
			return from + (to - from) * t * (2f - t);
		}

		/// <summary>
		/// Interpolates with a quadratic ease-in-out curve (slow start and end).
		/// </summary>
		public static float EaseInOut(float from, float to, float t)
		{
			t = Clamp01(t);
			float f = t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			return from + (to - from) * f;
		}

		public static double EaseIn(double from, double to, double t) { t = Clamp01(t); return from + (to - from) * t * t; }
		public static double EaseOut(double from, double to, double t) { t = Clamp01(t); return from + (to - from) * t * (2.0 - t); }
		public static double EaseInOut(double from, double to, double t)
		{
			t = Clamp01(t);
			double f = t < 0.5 ? 2.0 * t * t : -1.0 + (4.0 - 2.0 * t) * t;
			return from + (to - from) * f;
		}

		/// <summary>
		/// Moves <paramref name="current"/> toward <paramref name="target"/> by at most <paramref name="maxDelta"/>.
		/// </summary>
		public static float MoveToward(this float current, float target, float maxDelta)
		{
			if (current < target)
				return current + maxDelta >= target ? target : current + maxDelta;
			if (current > target)
				return current - maxDelta <= target ? target : current - maxDelta;
			return target;
		}

		public static double MoveToward(this double current, double target, double maxDelta)
		{
			if (current < target)
				return current + maxDelta >= target ? target : current + maxDelta;
			if (current > target)
				return current - maxDelta <= target ? target : current - maxDelta;
			return target;
		}

		/// <summary>
		/// Applies <paramref name="delta"/> to <paramref name="from"/>, but never carries it past <paramref name="to"/>.
		/// </summary>
		public static float ReconcileToward(this float from, float to, float delta)
		{
			float result = from + delta;
			if ((from <= to && result > to) || (from >= to && result < to))
				return to;
			return result;
		}

		public static double ReconcileToward(this double from, double to, double delta)
		{
			double result = from + delta;
			if ((from <= to && result > to) || (from >= to && result < to))
				return to;
			return result;
		}

		/// <summary>
		/// The fraction of a remaining error to correct over <paramref name="deltaTime"/> seconds, where
		/// <paramref name="factor"/> is the fraction corrected per second.
		/// </summary>
		public static float SmoothDamp(float deltaTime, float factor)
		{
			factor = Clamp01(factor);
			return 1f - (float)Math.Pow(1f - factor, deltaTime);
		}

		public static float SmoothDamp(double deltaTime, float factor)
		{
			return SmoothDamp((float)deltaTime, factor);
		}

		#endregion

		#region Time Functions

		/// <summary>
		/// A smooth wave between 0 and 1 with the given period; 0 at time 0.
		/// </summary>
		public static float Wave(float time, float period)
		{
			if (period <= 0f)
				return 0f;
			return 0.5f - 0.5f * (float)Math.Cos(time / period * TwoPi);
		}

		public static float Wave(double time, double period)
		{
			if (period <= 0.0)
				return 0f;
			return (float)(0.5 - 0.5 * Math.Cos(time / period * Math.PI * 2));
		}

		/// <summary>
		/// 1 while a blink is on, 0 while off; blinks <paramref name="count"/> times (forever if negative), then stays 0.
		/// </summary>
		public static float Blink(float time, float onDuration, float offDuration, int count)
		{
			float period = onDuration + offDuration;
			if (time < 0f || period <= 0f)
				return 0f;
			if (count >= 0 && time >= period * count)
				return 0f;
			return time % period < onDuration ? 1f : 0f;
		}

		public static float Blink(double time, double onDuration, double offDuration, int count)
		{
			return Blink((float)time, (float)onDuration, (float)offDuration, count);
		}

		#endregion
	}
}
