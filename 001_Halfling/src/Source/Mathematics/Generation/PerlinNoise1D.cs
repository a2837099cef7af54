using System.Runtime.CompilerServices;
using Halfling.Serialization;
using System;
using System.Linq;

namespace Halfling.Generation
{
  public class PerlinNoise1D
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
    public float GridSize { get; set; }

    /// <summary>
    /// Period before pattern repeats.
    /// </summary>
    [Serialize(Optional = true)]
    public int Repeat { get; set; }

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
    // funcs

    public float GetValue(float x, uint extraSeed = 0)
    {
      float value = 0;

      if (!OutputScale.Equals(0))
      {
        x *= GridSize;

        int amplFactor = 1;
        float freqFactor = 1;

        uint seed = Seed ^ GetHash(extraSeed);
        for (int i = 0; i < Octaves; i++)
        {
          // calculate octave value
          var octaveValue = GetOctaveValue(x * amplFactor, Repeat * amplFactor, seed);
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
    private static float GetOctaveValue(float x, int repeat, uint seed)
    {
      int x0 = (int)Mathx.Floor(x);
      int x1 = x0 + 1;
      float d = Fade(x - x0);

      if (repeat > 0)
      {
        x0 = Mathx.Wrap(x0, repeat);
        x1 = Mathx.Wrap(x1, repeat);
      }
      return Lerp(GetGradientValue(x0, seed), GetGradientValue(x1, seed), d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetGradientValue(int x, uint seed)
    {
      // produce stable pseudo-random float in range -1 - 1
      uint rand = GetHash(seed * 397 ^ (uint)x);
      return (float)rand / uint.MaxValue * 2 - 1;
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
    private static float Fade(float t)
    {
      // ease curve
      // 6t^5 - 15t^4 + 10t^3
      return t * t * t * (t * (t * 6 - 15) + 10);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Lerp(float from, float to, float t)
    {
      return from + (to - from) * t;
    }
  }
}
