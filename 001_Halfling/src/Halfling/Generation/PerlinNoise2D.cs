using Halfling.Geometry;
using Halfling.Serialization;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Halfling.Generation
	{
	/// <summary>
	/// A simple 2D Perlin noise object, GLSL style.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class PerlinNoise2D
		{
		/// <summary>
		/// Note: The random number generator becomes predictable up to 4B years from seed (in game).
		/// </summary>
		[Serialize(Optional = true)]
		public uint Seed { get; set; }

		/// <summary>
		/// Size of grid to apply noise. Note: The smaller the size the more detailed the noise.
		/// </summary>
		[Serialize(Optional = true)]
		public Vector2D GridSize { get; set; }

		/// <summary>
		/// Repeat the noise horizontally (0 or less to disable).
		/// </summary>
		[Serialize(Optional = true)]
		public int RepeatX { get; set; }

		/// <summary>
		/// Repeat the noise vertically (0 or less to disable).
		/// </summary>
		[Serialize(Optional = true)]
		public int RepeatY { get; set; }


		/// <summary>
		/// Number of octaves to run the noise over.
		/// </summary>
		[Serialize(Optional = true)]
		public int Octaves { get; set; }

		/// <summary>
		/// Determines how much each octave contributes to the overall shape (adjusts amplitude).
		/// </summary>
		[Serialize(Optional = true)]
		public float Persistence { get; set; }

		/// <summary>
		/// Post-process the output scale (0 always yields 0).
		/// </summary>
		[Serialize(Optional = true)]
		public float OutputScale { get; set; }

		/// <summary>
		/// Post-process the generated noise value.
		/// </summary>
		[Serialize(Optional = true)]
		public Range<float> ClampOutput { get; set; }

		private static readonly Vector2D[] GRADIENTS;

		static PerlinNoise2D()
			{
			// create normalized 2d points evenly spread around a unit circle
			GRADIENTS = new Vector2D[256];
			float scale = Vector2D.One.Magnitude;
			for (int i = 0; i < GRADIENTS.Length; ++i)
				{
				float t = Mathx.TwoPi / GRADIENTS.Length * i;
				GRADIENTS[i] = Vector2D.FromAngle(t) * scale;
				}
			}

		/// <summary>
		/// Retrieves the 2D noise value at the specified position.
		/// </summary>
		public float GetValue(Vector2D point, uint extraSeed = 0)
			{
			return GetValue(point.X, point.Y, extraSeed);
			}

		/// <summary>
		/// Retrieves the 2D noise value at the specified position.
		/// </summary>
		public float GetValue(float x, float y, uint extraSeed = 0)
			{
			if (OutputScale.Equals(0)) return 0;
			x /= GridSize.X;
			y /= GridSize.Y;
			float result = 0;
			int frequency = 1;
			float amplitude = 1;
			uint seed = Seed ^ GetHash(extraSeed);
			for (int i = 0; i < Octaves; i++)
				{
				float sample = GetOctaveValue(x * frequency, y * frequency, RepeatX * frequency, RepeatY * frequency, seed);
				result += sample * amplitude;
				amplitude *= Persistence;
				frequency *= 2;
				seed = GetHash(seed);
				}
			if (ClampOutput.Min == 0 && ClampOutput.Max == 0) return result * OutputScale;
			return (result * OutputScale).Clamp(ClampOutput.Min, ClampOutput.Max);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float GetOctaveValue(float x, float y, int repeatX, int repeatY, uint seed)
			{
			//Get lattice cell, then find content/dimension offset from it's corner.
			int x0 = (int)Mathx.Floor(x);
			int x1 = x0 + 1;
			int y0 = (int)Mathx.Floor(y);
			int y1 = y0 + 1;

			int repeatX0;
			int repeatX1;
			if (repeatX != 0)
				{
				repeatX0 = ((x0 % repeatX) + repeatX) % repeatX;
				repeatX1 = ((x1 % repeatX) + repeatX) % repeatX;
				}
			else
				{
				repeatX0 = x0;
				repeatX1 = x1;
				}

			int repeatY0;
			int repeatY1;
			if (repeatY != 0)
				{
				repeatY0 = ((y0 % repeatY) + repeatY) % repeatY;
				repeatY1 = ((y1 % repeatY) + repeatY) % repeatY;
				}
			else
				{
				repeatY0 = y0;
				repeatY1 = y1;
				}

			float sx = Fade(x - x0);
			float sy = Fade(y - y0);

			float gradY0;
			float gradY1;
			float ix;

			ix = sx;
			float gradX0 = DotGridGradient(x0, y0, repeatX0, repeatY0, x, y, seed);
			float gradX1 = DotGridGradient(x1, y0, repeatX1, repeatY0, x, y, seed);
			gradY0 = Lerp(gradX0, gradX1, ix);

			ix = sx;
			float gradX0B = DotGridGradient(x0, y1, repeatX0, repeatY1, x, y, seed);
			float gradX1B = DotGridGradient(x1, y1, repeatX1, repeatY1, x, y, seed);
			gradY1 = Lerp(gradX0B, gradX1B, ix);

			return Lerp(gradY0, gradY1, sy);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float DotGridGradient(int ix, int iy, int rx, int ry, float x, float y, uint seed)
			{
			float dx = x - ix;
			float dy = y - iy;
			Vector2D g = GetGradientVector(rx, ry, seed);
			return dx * g.X + dy * g.Y;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Vector2D GetGradientVector(int x, int y, uint seed)
			{
			byte hash = GetByteHash(x, y, seed);
			return GRADIENTS[hash];
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static uint GetHash(uint x)
			{
			x = ((x >> 16) ^ x) * 0x45d9f3b;
			x = ((x >> 16) ^ x) * 0x45d9f3b;
			x = (x >> 16) ^ x;
			return x;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static byte GetByteHash(int x, int y, uint seed)
			{
			uint hash = GetHash((seed * 397 ^ (uint)x) * 397 ^ (uint)y);
			return (byte)((hash & 0xFF) ^ ((hash & 0xFF00) >> 8) ^ ((hash & 0xFF0000) >> 16) ^ ((hash & 0xFF000000) >> 24));
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float Fade(float t)
			{
			return t * t * t * ((t * (t * 6 - 15)) + 10);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float Lerp(float from, float to, float t)
			{
			return from + ((to - from) * t);
			}
		}
	}
