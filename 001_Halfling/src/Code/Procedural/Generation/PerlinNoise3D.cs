using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Generation
{
	/// <summary>
	/// Perlin noise function for values in 3 dimensions.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public partial class PerlinNoise3D
	{
		static PerlinNoise3D ()
		{
			GRADIENTS = new Vector3D[256];
			
			// Inputs are integers so set the distance to the unit circle up
			float cos = 2f / GRADIENTS.Length;
			float acos = (float)System.Math.PI * (3 - (float)System.Math.Sqrt (5));
			float magnitude = Vector3D.One.Magnitude;
			for (int i = 0; i < GRADIENTS.Length; i++) {
				float ycomp = i * cos - 1 + cos / 2;
				float ratio = (float)System.Math.Sqrt (1 - ycomp * ycomp);
				float angle = i * acos;
				float xcomp = (float)System.Math.Cos (angle) * ratio;
				float zcomp = (float)System.Math.Sin (angle) * ratio;
				GRADIENTS[i] = new Vector3D (xcomp, ycomp, zcomp) * magnitude;
			}
		}
		
		/// <summary>
		/// Initial seed.
		/// </summary>
		[Serial(Optional = true)]
		public uint Seed { get; set; }
		
		/// <summary>
		/// Minimum size of a grid cube.
		/// 
		/// GridSize.X > GetValue > X guarantees that in the X-dimension 1/GridSize.X fraction of the "noise" shows up.
		/// 
		/// Without a grid size, one could still use a given step for generating input of appropriate size; but for alternative noise matching without
		/// a given scale GridSize can be skipped.
		/// </summary>
		[Serial(Optional = true)]
		public Vector3D GridSize { get; set; }
		
		/// <summary>
		/// Number of cubes after which the pattern repeats on X. 0 for infinite ('natural' repeat only).
		/// </summary>
		[Serial(Optional = true)]
		public int RepeatX { get; set; }
		
		/// <summary>
		/// Number of cubes after which the pattern repeats on Y. 0 for infinite ('natural' repeat only).
		/// </summary>
		[Serial(Optional = true)]
		public int RepeatY { get; set; }
		
		/// <summary>
		/// Number of cubes after which the pattern repeats on Z. 0 for infinite ('natural' repeat only).
		/// </summary>
		[Serial(Optional = true)]
		public int RepeatZ { get; set; }
		
		/// <summary>
		/// Number of octaves - const upper bound for loop.
		/// </summary>
		[Serial(Optional = true)]
		public int Octaves { get; set; }
		
		/// <summary>
		/// Relative contribution per octave.
		/// </summary>
		[Serial(Optional = true)]
		public float Persistence { get; set; }
		
		/// <summary>
		/// Output scaling factor;
		/// </summary>
		[Serial(Optional = true)]
		public float OutputScale { get; set; }

		/// <summary>
		/// If Min and Max are not default, clamps output.
		/// </summary>
		[Serial(Optional = true)]
		public Range<float> ClampOutput { get; set; }
		
		public float GetValue (Vector3D point, uint extraSeed = 0)
		{
			return GetValue (point.X, point.Y, point.Z, extraSeed);
		}
		
		public float GetValue (float x, float y, float z, uint extraSeed = 0)
		{
			// Take completely out of the equation
			if (this.OutputScale == 0) {
				return 0;
			}
			
			// → Scale-independent space
			// Note the off effect of a grid size of 0. You can use zero as the final value for 'Seed', but NO USE for a grid size.
			// If using zero, "Seed" becomes... meh. Pointless.
			x /= GridSize.X;
			y /= GridSize.Y;
			z /= GridSize.Z;
				
			float final = 0;
			int portion = 1;
			float influence = 1;
			uint octaveSeed = Seed ^ GetHash (extraSeed);
			for (int i = 0; i < Octaves; ++i) {
				// "How noisy is this point?"
				float noise = GetOctaveValue (x * portion, y * portion, z * portion, RepeatX * portion, RepeatY * portion, RepeatZ * portion, octaveSeed);
				
				// Sum the noise into a scaled value
				final += noise * influence;
				
				// Next octave influense/portion
				influence *= Persistence;
				portion *= 2;
				
				// Next octave seed
				octaveSeed = GetHash (octaveSeed);
			}
			
			// Everything clampf'd.
			return (ClampOutput.Min == 0 && ClampOutput.Max == 0) ? final * OutputScale : Mathx.Clamp (final * OutputScale, ClampOutput.Min, ClampOutput.Max);
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static float GetOctaveValue (float x, float y, float z, int repeatX, int repeatY, int repeatZ, uint seed)
		{
			// bounding grid cube
			int x0 = (int)System.Math.Floor (x);
			int x1 = x0 + 1;
			int y0 = (int)System.Math.Floor (y);
			int y1 = y0 + 1;
			int z0 = (int)System.Math.Floor (z);
			int z1 = z0 + 1;
			
			// "band position" ~ distance from each bounding face of box (left, right, top, bottom, front, back)
			float xBand = Fade (x - (float)x0);
			float yBand = Fade (y - (float)y0);
			float zBand = Fade (z - (float)z0);
			
			// Trilinear interpolation
			return
				Lerp (
					Lerp (
						Lerp (DotGridGradient (x0, y0, z0, x, y, z, repeatX, repeatY, repeatZ, seed), DotGridGradient (x1, y0, z0, x, y, z, repeatX, repeatY, repeatZ, seed), xBand),
						Lerp (DotGridGradient (x0, y1, z0, x, y, z, repeatX, repeatY, repeatZ, seed), DotGridGradient (x1, y1, z0, x, y, z, repeatX, repeatY, repeatZ, seed), xBand),
						yBand),
					Lerp (
						Lerp (DotGridGradient (x0, y0, z1, x, y, z, repeatX, repeatY, repeatZ, seed), DotGridGradient (x1, y0, z1, x, y, z, repeatX, repeatY, repeatZ, seed), xBand),
						Lerp (DotGridGradient (x0, y1, z1, x, y, z, repeatX, repeatY, repeatZ, seed), DotGridGradient (x1, y1, z1, x, y, z, repeatX, repeatY, repeatZ, seed), xBand),
						yBand), zBand);
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static float DotGridGradient (int ix, int iy, int iz, float x, float y, float z, int repeatX, int repeatY, int repeatZ, uint seed)
		{
			// Diffs Gets the vector to the square corner from x,y
			float dx = x - ix;
			float dy = y - iy;
			float dz = z - iz;
			
			Vector3D gradient = GetGradientVector (ix, iy, iz, repeatX, repeatY, repeatZ, seed);
			
			// Shortcut
			return (dx * gradient.X + dy * gradient.Y + dz * gradient.Z);
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static Vector3D GetGradientVector (int x, int y, int z, int repeatX, int repeatY, int repeatZ, uint seed)
		{
			// Take x into valid repeat range
			if (repeatX != 0) {
				x = ((x % repeatX) + repeatX) % repeatX;
			}
			
			// Take y into valid repeat range
			if (repeatY != 0) {
				y = ((y % repeatY) + repeatY) % repeatY;
			}
			
			// Take z into valid repeat range
			if (repeatZ != 0) {
				z = ((z % repeatZ) + repeatZ) % repeatZ;
			}
			
			// Get hash of the resulting position -> map table
			byte b = GetByteHash (x, y, z, seed);
			
			// Can query the cache now
			return GRADIENTS[b];
		}
		
		/// <summary>
		/// Get new uint from another uint
		/// </summary>
		/// <param name="x">Number to hash.</param>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static uint GetHash (uint x)
		{
			x = ((x >> 16) ^ x) * 0x045d9f3b;
			x = ((x >> 16) ^ x) * 0x045d9f3b;
			x = (x >> 16) ^ x;
			return x;
		}
		
		/// <summary>
		/// Convert uint to byte. Hashes x, y & z with given seed first.
		/// </summary>
		/// <param name="x">Number to hash with y (and seed).</param>
		/// <param name="y">Number to hash with x (and seed).</param>
		/// <param name="seed">Hash seed for additional control over hash pattern.</param>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static byte GetByteHash (int x, int y, int z, uint seed)
		{
			// Something vaguely random
			uint h = GetHash ((((seed * 397 ^ (uint)x) * 397) ^ (uint)y) * 397 ^ (uint)z);
			return (byte)((h & 0xff) ^ ((h & 0xff00) >> 8) ^ ((h & 0xff0000) >> 16) ^ ((h & 0xff000000) >> 24));
		}
		
		/// <summary>
		/// Smoothed value between (0..1).
		/// https://en.wikipedia.org/wiki/Smoothstep
		/// 
		/// 6t⁵ − 15t⁴ + 10t³
		/// </summary>
		/// <param name="t">Value between (0..1) inclusive .</param>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static float Fade (float t)
		{
			return t * t * t * (t * (t * 6.0f - 15.0f) + 10.0f);
		}
		
		/// <summary>
		/// Linear interpolation.
		/// https://en.wikipedia.org/wiki/Linear_interpolation
		/// </summary>
		/// <returns>The interpolation of the input range.</returns>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		/// <param name="t">The alpha value.</param>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		public static float Lerp (float from, float to, float t)
		{
			return from + (to - from) * t;
		}
	}
}
