using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Generation
{
	/// <summary>
	/// Perlin noise function for values in 2 dimensions.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public partial class PerlinNoise2D
	{
		/// <summary>
		/// Initial seed.
		/// </summary>
		[Serial(Optional = true)]
		public uint Seed { get; set; }
		
		/// <summary>
		/// Minimum size of a grid square.
		/// 
		/// GridSize.X > GetValue > X guarantees 1/GridSize.X fraction of the "octaves" show up.
		/// 
		/// Without a grid size, one could still use a given step for generating gradients; but for alternative noise matching without a given scale
		/// GridSize can be skipped.
		/// </summary>
		[Serial(Optional = true)]
		public Vector2D GridSize { get; set; }
		
		/// <summary>
		/// Number of squares after which the pattern repeats on X. 0 for infinite ('natural' repeat only).
		/// </summary>
		[Serial(Optional = true)]
		public int RepeatX { get; set; }
		
		/// <summary>
		/// Number of squares after which the pattern repeats on Y. 0 for infinite ('natural' repeat only).
		/// </summary>
		[Serial(Optional = true)]
		public int RepeatY { get; set; }
		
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
		
		static PerlinNoise2D ()
		{
			GRADIENTS = new Vector2D[256];
			
			// Inputs are integers so set the distance to the unit circle up
			float magnitude = Vector2D.One.Magnitude;
			for (int i = 0; i < GRADIENTS.Length; i++) {
				float angle = 2 * (float)System.Math.PI / GRADIENTS.Length * i;
				GRADIENTS[i] = Vector2D.FromAngle (angle) * magnitude;
			}
		}
		
		public float GetValue (Vector2D point, uint extraSeed = 0)
		{
			return GetValue (point.X, point.Y, extraSeed);
		}
		
		public float GetValue (float x, float y, uint extraSeed = 0)
		{
			// Take completely out of the equation
			if (this.OutputScale == 0) {
				return 0;
			}
			
			// → Scale-independent space
			// Note the off effect of a grid size of 0... you can use zero as the final value for 'Seed', but NO USE for a grid size.
			// If using zero, "Seed" becomes... meh. Pointless.
			x /= GridSize.X;
			y /= GridSize.Y;
				
			float final = 0;
			int portion = 1;
			float influence = 1;
			uint octaveSeed = Seed ^ GetHash (extraSeed);
			for (int i = 0; i < Octaves; ++i) {
				// "How noisy is this point?"
				float noise = GetOctaveValue (x * portion, y * portion, RepeatX * portion, RepeatY * portion, octaveSeed);
				
				// Sum the noise into a scaled value
				final += noise * influence;
				
				// Next octave influense/portion
				influence *= Persistence;
				portion *= 2;
				
				// Next octave seed
				octaveSeed = GetHash (octaveSeed);
			}
						
			// Everything clampf'd.
			if (ClampOutput.Min == 0 && ClampOutput.Max == 0) {
				return final * OutputScale;
			}
			return Mathx.Clamp (final * OutputScale, ClampOutput.Min, ClampOutput.Max);
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static float GetOctaveValue (float x, float y, int repeatX, int repeatY, uint seed)
		{
			// bounding grid square
			int x0 = (int)System.Math.Floor (x);
			int x1 = x0 + 1;
			int y0 = (int)System.Math.Floor (y);
			int y1 = y0 + 1;
			
			// "band position" ~ distance from each bounding face of box (left, top)
			float xBand = Fade (x - (float)x0);
			float yBand = Fade (y - (float)y0);
			
			// Bilinear interpolation
			return
				Lerp (
					Lerp (DotGridGradient (x0, y0, x, y, repeatX, repeatY, seed), DotGridGradient (x1, y0, x, y, repeatX, repeatY, seed), xBand),
					Lerp (DotGridGradient (x0, y1, x, y, repeatX, repeatY, seed), DotGridGradient (x1, y1, x, y, repeatX, repeatY, seed), xBand), yBand);
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static float DotGridGradient (int ix, int iy, float x, float y, int repeatX, int repeatY, uint seed)
		{
			// Diffs Gets the vector to the square corner from x,y
			float dx = x - ix;
			float dy = y - iy;
			
			Vector2D gradient = GetGradientVector (ix, iy, repeatX, repeatY, seed);
			
			// Shortcut
			return (dx * gradient.X + dy * gradient.Y);
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static Vector2D GetGradientVector (int x, int y, int repeatX, int repeatY, uint seed)
		{
			// Take x into valid repeat range
			if (repeatX != 0) {
				x = ((x % repeatX) + repeatX) % repeatX;
			}
			
			// Take y into valid repeat range
			if (repeatY != 0) {
				y = ((y % repeatY) + repeatY) % repeatY;
			}
			
			// Get hash of the resulting position -> map table
			byte b = GetByteHash (x, y, seed);
			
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
		/// Convert uint to byte. Hashes x & y with given seed first.
		/// </summary>
		/// <param name="x">Number to hash with y (and seed).</param>
		/// <param name="y">Number to hash with x (and seed).</param>
		/// <param name="seed">Hash seed for additional control over hash pattern.</param>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static byte GetByteHash (int x, int y, uint seed)
		{
			// Something vaguely random
			uint h = GetHash ((seed * 397 ^ (uint)x) * 397 ^ (uint)y);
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
