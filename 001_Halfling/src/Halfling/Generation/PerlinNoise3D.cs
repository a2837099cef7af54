using Halfling.Geometry;
using Halfling.Serialization;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Halfling.Generation
	{
	/// <summary>
	/// A simple 3D Perlin noise object, GLSL style.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class PerlinNoise3D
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
		public Vector3D GridSize { get; set; }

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
		/// Repeat the noise elevation (0 or less to disable).
		/// </summary>
		[Serialize(Optional = true)]
		public int RepeatZ { get; set; }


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

		private static readonly Vector3D[] GRADIENTS;

		static PerlinNoise3D()
			{
			GRADIENTS = new Vector3D[256];

			int n = GRADIENTS.Length;
            float a = 2f / n;
            float b = (float)Math.PI * (3f - Mathx.Sqrt(5f));
			float scale = Vector3D.One.Magnitude;
			for (int i = 0; i < n; ++i)
				{
				float y = i * a - 1 + (a / 2);
                float r = Mathx.Sqrt(1f - y * y);
                float phi = i * b;

                float x = Mathx.Cos(phi) * r;
                float z = Mathx.Sin(phi) * r;
				GRADIENTS[i] = new Vector3D(x, y, z) * scale;
				}
			}

		/// <summary>
		/// Retrieves the 3D noise value at the specified position.
		/// </summary>
		public float GetValue(Vector3D point, uint extraSeed = 0)
			{
			return GetValue(point.X, point.Y, point.Z, extraSeed);
			}

		/// <summary>
		/// Retrieves the 3D noise value at the specified position.
		/// </summary>
		public float GetValue(float x, float y, float z, uint extraSeed = 0)
			{
			if (OutputScale.Equals(0)) return 0;
			x /= GridSize.X;
			y /= GridSize.Y;
			z /= GridSize.Z;
			float result = 0;
			int frequency = 1;
			float amplitude = 1;
			uint seed = Seed ^ GetHash(extraSeed);
			for (int i = 0; i < Octaves; i++)
				{
				float sample = GetOctaveValue(x * frequency, y * frequency, z * frequency, RepeatX * frequency, RepeatY * frequency, RepeatZ * frequency, seed);
				result += sample * amplitude;
				amplitude *= Persistence;
				frequency *= 2;
				seed = GetHash(seed);
				}
			if (ClampOutput.Min == 0 && ClampOutput.Max == 0) return result * OutputScale;
			return (result * OutputScale).Clamp(ClampOutput.Min, ClampOutput.Max);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float GetOctaveValue(float x, float y, float z, int repeatX, int repeatY, int repeatZ, uint seed)
			{
			//Get lattice cell, then find content/dimension offset from it's corner.
			int x0 = (int)Mathx.Floor(x);
			int x1 = x0 + 1;
			int y0 = (int)Mathx.Floor(y);
			int y1 = y0 + 1;
			int z0 = (int)Mathx.Floor(z);
			int z1 = z0 + 1;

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

			int repeatZ0;
			int repeatZ1;
			if (repeatZ != 0)
				{
				repeatZ0 = ((z0 % repeatZ) + repeatZ) % repeatZ;
				repeatZ1 = ((z1 % repeatZ) + repeatZ) % repeatZ;
				}
			else
				{
				repeatZ0 = z0;
				repeatZ1 = z1;
				}

			float sx = Fade(x - x0);
			float sy = Fade(y - y0);
			float sz = Fade(z - z0);

			float gradY0_Z0;
			float gradY1_Z0;
			float ix;

			ix = sx;
			float gradX0_Z0 = DotGridGradient(x0, y0, z0, repeatX0, repeatY0, repeatZ0, x, y, z, seed);
			float gradX1_Z0 = DotGridGradient(x1, y0, z0, repeatX1, repeatY0, repeatZ0, x, y, z, seed);
			gradY0_Z0 = Lerp(gradX0_Z0, gradX1_Z0, ix);

			ix = sx;
			float gradX0_Z1 = DotGridGradient(x0, y1, z0, repeatX0, repeatY1, repeatZ0, x, y, z, seed);
			float gradX1_Z1 = DotGridGradient(x1, y1, z0, repeatX1, repeatY1, repeatZ0, x, y, z, seed);
			gradY1_Z0 = Lerp(gradX0_Z1, gradX1_Z1, ix);

			float gradZ0 = Lerp(gradY0_Z0, gradY1_Z0, sy);






			float gradY0_Z0B;
			float gradY1_Z0B;

			ix = sx;
			float gradX0_Z0B = DotGridGradient(x0, y0, z1, repeatX0, repeatY0, repeatZ1, x, y, z, seed);
			float gradX1_Z0B = DotGridGradient(x1, y0, z1, repeatX1, repeatY0, repeatZ1, x, y, z, seed);
			gradY0_Z0B = Lerp(gradX0_Z0B, gradX1_Z0B, ix);

			ix = sx;
			float gradX0_Z1B = DotGridGradient(x0, y1, z1, repeatX0, repeatY1, repeatZ1, x, y, z, seed);
			float gradX1_Z1B = DotGridGradient(x1, y1, z1, repeatX1, repeatY1, repeatZ1, x, y, z, seed);
			gradY1_Z0B = Lerp(gradX0_Z1B, gradX1_Z1B, ix);

			float gradZ1 = Lerp(gradY0_Z0B, gradY1_Z0B, sy);

			return Lerp(gradZ0, gradZ1, sz);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float DotGridGradient(int ix, int iy, int iz, int rx, int ry, int rz, float x, float y, float z, uint seed)
			{
			float dx = x - ix;
			float dy = y - iy;
			float dz = z - iz;
			Vector3D g = GetGradientVector(rx, ry, rz, seed);
			return dx * g.X + dy * g.Y + dz * g.Z;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Vector3D GetGradientVector(int x, int y, int z, uint seed)
			{
			byte hash = GetByteHash(x, y, z, seed);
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
		private static byte GetByteHash(int x, int y, int z, uint seed)
			{
			uint hash = GetHash((((seed * 397 ^ (uint)x) * 397 ^ (uint)y) * 397 ^ (uint)z));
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
