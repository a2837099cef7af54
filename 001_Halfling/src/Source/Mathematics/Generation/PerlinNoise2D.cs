using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Serialization;
using System;
using System.Linq;

namespace Halfling.Generation
{
  [ReflectiveSerialization(Explicit = true)]
  public partial class PerlinNoise2D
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
    public Vector2D GridSize { get; set; }
    
    /// <summary>
    /// Period before pattern repeats.
    /// </summary>
    [Serialize(Optional = true)]
    public IntVector2D Repeat { get; set; }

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

    static PerlinNoise2D()
    {
      // uniform circular distribution
      GRADIENTS = new Vector2D[256];
      float gradLen = Vector2D.One.Magnitude;
      for (int i = 0; i < GRADIENTS.Length; i++)
      {
        float angle = ((float)(Math.PI * 2) / GRADIENTS.Length) * i;
        GRADIENTS[i] = Vector2D.FromAngle(angle) * gradLen;
      }
    }

    // ===========================================================
    // funcs

    public float GetValue(Vector2D point, uint extraSeed = 0)
    {
      return GetValue(point.X, point.Y, extraSeed);
    }

    public float GetValue(float x, float y, uint extraSeed = 0)
    {
      float value = 0;

      if (!OutputScale.Equals(0))
      {
        x *= GridSize.X;
        y *= GridSize.Y;

        int amplFactor = 1;
        float freqFactor = 1;

        uint seed = Seed ^ GetHash(extraSeed);
        for (int i = 0; i < Octaves; i++)
        {
          // calculate octave value
          var octaveValue = GetOctaveValue(x * amplFactor, y * amplFactor, Repeat.X * amplFactor, Repeat.Y * amplFactor, seed);
          value += octaveValue * freqFactor;
          freqFactor *= Persistence;
          amplFactor *= 2;
        }
      }

      value = Mathx.Pow(Mathx.Abs(value), OutputExponent) * Mathx.Sign(value);
      value *= OutputScale;
      value += OutputShift;

      // clamp to output range
      return Mathx.Clamp(value, ClampOutput.Min, ClampOutput.Max);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetOctaveValue(float x, float y, int repeatX, int repeatY, uint seed)
    {
      // lattice points
      int x0 = (int)Mathx.Floor(x);
      int y0 = (int)Mathx.Floor(y);
      int x1 = x0 + 1;
      int y1 = y0 + 1;


      // distance from top-left coord for point
      float xd = x - x0;
      float yd = y - y0;

      // ease curves
      float xf = Fade(xd);
      float yf = Fade(yd);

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

      // calculate gradient table indices for each of our 4 vertices
      int hashbl = GetByteHash(x0, y0, seed);
      int hashbr = GetByteHash(x1, y0, seed);
      int hashtl = GetByteHash(x0, y1, seed);
      int hashtr = GetByteHash(x1, y1, seed);

      // calculate values for each gradient vertex
      float bl = GetGradientVector(hashbl, xd, yd);
      float br = GetGradientVector(hashbr, xd - 1, yd);
      float tl = GetGradientVector(hashtl, xd, yd - 1);
      float tr = GetGradientVector(hashtr, xd - 1, yd - 1);

      // blend values
      return Lerp(Lerp(bl, br, xf), Lerp(tl, tr, xf), yf);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetGradientVector(int hash, float x, float y)
    {
      Vector2D g = GRADIENTS[hash & 255];
      return g.X * x + g.Y * y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint GetHash(uint x)
    {
      // integer hash
      x = ((x >> 16) ^ x) * 0x45D9F3B;
      x = ((x >> 16) ^ x) * 0x45D9F3B;
      x = ((x >> 16) ^ x);
      return x;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte GetByteHash(int x, int y, uint seed)
    {
      // hash of the lattice point, folded into a byte
      uint hash = GetHash((seed * 397 ^ (uint)x) * 397 ^ (uint)y);
      return (byte)(hash ^ ((hash & 0x0000FF00) >> 8) ^ ((hash & 0x00FF0000) >> 16) ^ ((hash & 0xFF000000) >> 24));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Fade(float t)
    {
      // ease curve - 6t^5 - 15t^4 + 10t^3
      return t * t * t * (t * (t * 6 - 15) + 10);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Lerp(float from, float to, float t)
    {
      return from + (to - from) * t;
    }
  }
}
