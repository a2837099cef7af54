/*
 * Computes seeded, optionally tiling 3D gradient noise, sums it over octaves and post-processes it
 * into a clamped float. GetValue scales the point by GridSize, then calls GetOctaveValue once per
 * octave at doubled coordinates. GetOctaveValue finds the surrounding lattice cube and hashes its
 * eight corners through GetByteHash into indices of the static GRADIENTS table, which the static
 * constructor fills once. It dots each gradient with the offset to the point and blends the eight
 * results with Fade-eased Lerp. The octave sum is then reshaped by OutputExponent, OutputScale,
 * OutputShift and ClampOutput.
 */
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Serialization;
using System;
using System.Linq;

namespace Halfling.Generation
{
  [ReflectiveSerialization(Explicit = true)]
  public partial class PerlinNoise3D
  {
    // ===========================================================
    // props

    /// <summary>
    /// Seed for random function.
    /// </summary>
    [Serialize(Optional = true)]
    public uint Seed { get; set; }

    /// <summary>
    /// Frequency of the first octave.
    /// </summary>
    [Serialize(Optional = true)]
    public Vector3D GridSize { get; set; }

    /// <summary>
    /// Period before pattern repeats.
    /// </summary>
    [Serialize(Optional = true)]
    public IntVector3D Repeat { get; set; }

    /// <summary>
    /// Level of fractal detail.
    /// </summary>
    [Serialize(Optional = true)]
    public int Octaves { get; set; }

    /// <summary>
    /// Factor to multiply frequency by each octave.
    /// </summary>
    [Serialize(Optional = true)]
    public float Persistence { get; set; }

    /// <summary>
    /// Post processing.
    /// </summary>
    [Serialize(Optional = true)]
    public float OutputExponent { get; set; }

    /// <summary>
    /// Post processing.
    /// </summary>
    [Serialize(Optional = true)]
    public float OutputScale { get; set; }

    /// <summary>
    /// Post processing.
    /// </summary>
    [Serialize(Optional = true)]
    public float OutputShift { get; set; }

    /// <summary>
    /// Post processing.
    /// </summary>
    [Serialize(Optional = true)]
    public Range<float> ClampOutput { get; set; }

    // ===========================================================
    // init

    static PerlinNoise3D()
    {
      // uniform spherical distribution
      // http://stackoverflow.com/questions/9600801/evenly-distributing-n-points-on-a-sphere
      GRADIENTS = new Vector3D[256];

      // Heights are evenly spaced and centred in 256 bands: offset is 2/256, so i = 0 gives z =
      // -0.99609375 and i = 255 gives z = 0.99609375, which keeps 1 - z*z positive for the square
      // root.
      float offset = 2f / GRADIENTS.Length;
      // This is the golden angle in radians, about 2.39996; stepping phi by it spreads successive
      // points around the axis instead of lining them up.
      float increment = (float)Math.PI * (3 - Mathx.Sqrt(5));
      // Each unit direction is scaled to length sqrt(3), the magnitude of Vector3D.One.
      float gradLen = Vector3D.One.Magnitude;
      for (int i = 0; i < GRADIENTS.Length; i++)
      {
        float z = i * offset - 1 + (offset / 2);
        float r = Mathx.Sqrt(1 - z * z);
        float phi = i * increment;
        float x = Mathx.Cos(phi) * r;
        float y = Mathx.Sin(phi) * r;

        // The spiral height goes into the Y component, so the spiral's pole axis is Y.
        GRADIENTS[i] = new Vector3D(x, z, y) * gradLen;
      }
    }

    // ===========================================================
    // funcs

    public float GetValue(Vector3D point, uint extraSeed = 0)
    {
      return GetValue(point.X, point.Y, point.Z, extraSeed);
    }

    public float GetValue(float x, float y, float z, uint extraSeed = 0)
    {
      float value = 0;

      // With a zero scale the octave loop is skipped, value stays 0, and only the post-processing
      // steps apply.
      if (!OutputScale.Equals(0))
      {
        x *= GridSize.X;
        y *= GridSize.Y;
        z *= GridSize.Z;

        // amplFactor multiplies the coordinates and repeat periods and doubles each octave, while
        // freqFactor weights each octave and is multiplied by Persistence; with Persistence 0.5,
        // three octaves sample at 1x, 2x and 4x and weigh 1, 0.5 and 0.25.
        int amplFactor = 1;
        float freqFactor = 1;

        // extraSeed is hashed before the XOR, so consecutive extraSeed values do not just flip the
        // low bits of Seed.
        uint seed = Seed ^ GetHash(extraSeed);
        // Repeat periods scale with the coordinates, so the tiling span in input space is the same
        // for every octave: a period of 4 cells at 1x becomes 8 cells at 2x. An Octaves value of
        // zero or less leaves value at 0.
        for (int i = 0; i < Octaves; i++)
        {
          // calculate octave value
          var octaveValue = GetOctaveValue(x * amplFactor, y * amplFactor, z * amplFactor, Repeat.X * amplFactor, Repeat.Y * amplFactor, Repeat.Z * amplFactor, seed);
          value += octaveValue * freqFactor;
          freqFactor *= Persistence;
          amplFactor *= 2;
        }
      }

      // This reshapes the magnitude but keeps the sign; with exponent 2, -0.5 becomes -0.25.
      value = Mathx.Pow(Mathx.Abs(value), OutputExponent) * Mathx.Sign(value);
      value *= OutputScale;
      value += OutputShift;

      // clamp to output range
      return Mathx.Clamp(value, ClampOutput.Min, ClampOutput.Max);
    }

    /// <summary>
    /// Corner offsets and fades are taken before wrapping, so wrapping only changes which gradients
    /// are hashed, not the distances used in the dot products.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetOctaveValue(float x, float y, float z, int repeatX, int repeatY, int repeatZ, uint seed)
    {
      // lattice points
      int x0 = (int)Mathx.Floor(x);
      int y0 = (int)Mathx.Floor(y);
      int z0 = (int)Mathx.Floor(z);
      int x1 = x0 + 1;
      int y1 = y0 + 1;
      int z1 = z0 + 1;

      // point location
      float xp = x - x0;
      float yp = y - y0;
      float zp = z - z0;

      // ease curves
      float xf = Fade(xp);
      float yf = Fade(yp);
      float zf = Fade(zp);

      // A repeat of zero or less disables tiling on that axis.
      if (repeatX > 0)
      {
        x0 = Mathx.Wrap(x0, repeatX);
        x1 = Mathx.Wrap(x1, repeatX);
      }

      if (repeatY > 0)
      {
        y0 = Mathx.Wrap(y0, repeatY);
        y1 = Mathx.Wrap(y1, repeatY);
      }

      if (repeatZ > 0)
      {
        z0 = Mathx.Wrap(z0, repeatZ);
        z1 = Mathx.Wrap(z1, repeatZ);
      }

      // calculate gradient table indices for each of our 8 vertices
      int hashbln = GetByteHash(x0, y0, z0, seed);
      int hashbrn = GetByteHash(x1, y0, z0, seed);
      int hashtln = GetByteHash(x0, y1, z0, seed);
      int hashtrn = GetByteHash(x1, y1, z0, seed);
      int hashblf = GetByteHash(x0, y0, z1, seed);
      int hashbrf = GetByteHash(x1, y0, z1, seed);
      int hashtlf = GetByteHash(x0, y1, z1, seed);
      int hashtrf = GetByteHash(x1, y1, z1, seed);

      // calculate values for each gradient vertex
      float bln = GetGradientVector(hashbln, xp, yp, zp);
      // Each offset runs from its corner to the point, so on a corner's far side the offset
      // subtracts 1 along that axis.
      float brn = GetGradientVector(hashbrn, xp - 1, yp, zp);
      float tln = GetGradientVector(hashtln, xp, yp - 1, zp);
      float trn = GetGradientVector(hashtrn, xp - 1, yp - 1, zp);
      float blf = GetGradientVector(hashblf, xp, yp, zp - 1);
      float brf = GetGradientVector(hashbrf, xp - 1, yp, zp - 1);
      float tlf = GetGradientVector(hashtlf, xp, yp - 1, zp - 1);
      float trf = GetGradientVector(hashtrf, xp - 1, yp - 1, zp - 1);

      // horizontal blend
      float ba = Lerp(Lerp(bln, brn, xf), Lerp(tln, trn, xf), yf);
      float bb = Lerp(Lerp(blf, brf, xf), Lerp(tlf, trf, xf), yf);

      // vertical blend
      return Lerp(ba, bb, zf);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetGradientVector(int hash, float x, float y, float z)
    {
      // The byte hash is already in 0..255, so the mask only bounds the table index.
      Vector3D g = GRADIENTS[hash & 255];
      // At a corner its own offset is zero, so each octave value is 0 exactly at lattice points.
      return g.X * x + g.Y * y + g.Z * z;
    }

    /// <summary>
    /// This shift-XOR-multiply integer mixer is used both on extraSeed and on the combined lattice
    /// coordinates.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint GetHash(uint x)
    {
      // integer hash
      x = ((x >> 16) ^ x) * 0x45D9F3B;
      x = ((x >> 16) ^ x) * 0x45D9F3B;
      x = ((x >> 16) ^ x);
      return x;
    }

    /// <summary>
    /// Multiplying by 397 before each XOR folds the seed and all three coordinates into one uint
    /// before GetHash mixes it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte GetByteHash(int x, int y, int z, uint seed)
    {
      // hash of the lattice point, folded into a byte
      uint hash = GetHash(((seed * 397 ^ (uint)x) * 397 ^ (uint)y) * 397 ^ (uint)z);
      // XOR folds all four bytes of the hash into the low byte, so the high bits still affect
      // which gradient is chosen.
      return (byte)(hash ^ ((hash & 0x0000FF00) >> 8) ^ ((hash & 0x00FF0000) >> 16) ^ ((hash & 0xFF000000) >> 24));
    }

    /// <summary>
    /// The ease curve has zero first and second derivatives at 0 and 1; Fade(0.5) = 0.125 * (0.5 *
    /// -12 + 10) = 0.5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Fade(float t)
    {
      // ease curve - 6t^5 - 15t^4 + 10t^3
      return t * t * t * (t * (t * 6 - 15) + 10);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Lerp(float origin, float target, float t)
    {
      return origin + (target - origin) * t;
    }
  }
}
