using Halfling.Geometry;
using Halfling.Serialization;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Halfling.Generation
	{
	/// <summary>
	/// A simple 1D Perlin noise object, GLSL style.
	/// </summary>
	public class PerlinNoise1D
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
		public float GridSize { get; set; }

		/// <summary>
		/// Repeat the noise (0 or less to disable).
		/// </summary>
		[Serialize(Optional = true)]
		public int Repeat { get; set; }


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

		/// <summary>
		/// Retrieves the 1D noise value at the specified position.
		/// </summary>
		public float GetValue(float x, uint extraSeed = 0)
			{
			if (OutputScale.Equals(0)) return 0;
			x /= GridSize;
			float result = 0;
			int frequency = 1;
			float amplitude = 1;
			uint seed = Seed ^ GetHash(extraSeed);
			for (int i = 0; i < Octaves; i++)
				{
				float sample = GetOctaveValue(x * frequency, Repeat * frequency, seed);
				result += sample * amplitude;
				amplitude *= Persistence;
				frequency *= 2;
				seed = GetHash(seed);
				}
			if (ClampOutput.Min == 0 && ClampOutput.Max == 0) return result * OutputScale;
			return (result * OutputScale).Clamp(ClampOutput.Min, ClampOutput.Max);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float GetOctaveValue(float x, int repeat, uint seed)
			{
			//Get lattice cell, then find content/dimension offset from it's corner.
			int x0 = (int)Mathx.Floor(x);
			int x1 = x0 + 1;

			int repeatX0;
			int repeatX1;
			if (repeat != 0)
				{
				repeatX0 = ((x0 % repeat) + repeat) % repeat;
				repeatX1 = ((x1 % repeat) + repeat) % repeat;
				}
			else
				{
				repeatX0 = x0;
				repeatX1 = x1;
				}

			float sx = Fade(x - x0);

			float gradX0 = GetGradientValue(repeatX0, seed);
			float gradX1 = GetGradientValue(repeatX1, seed);
			float ix = sx;
			return Lerp(gradX0, gradX1, ix);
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
		private static float GetGradientValue(int x, uint seed)
			{
			uint hash = GetHash((seed * 397) ^ (uint)x);
			return hash / (float)uint.MaxValue * 2 - 1;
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
