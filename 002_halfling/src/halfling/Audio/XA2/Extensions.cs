/*
 * Converts the engine's filter type and optional filter settings into SharpDX XAudio2 filter
 * values; the settings overload maps the type through the enum overload, normalizes hertz by the
 * voice's sample rate and inverts Q.
 */
using System;
using SharpDX.XAudio2;

namespace Halfling.Audio.XA2
{
	internal static class Extensions
	{
		public static SharpDX.XAudio2.FilterType ToXAudio2(this Halfling.Audio.FilterType ft)
		{
			switch (ft)
			{
				case Audio.FilterType.LowPassOnePole: return SharpDX.XAudio2.FilterType.LowPassOnePoleFilter;
				case Audio.FilterType.LowPass: return SharpDX.XAudio2.FilterType.LowPassFilter;
				case Audio.FilterType.HighPassOnePole: return SharpDX.XAudio2.FilterType.HighPassOnePoleFilter;
				case Audio.FilterType.HighPass: return SharpDX.XAudio2.FilterType.HighPassFilter;
				case Audio.FilterType.BandPass: return SharpDX.XAudio2.FilterType.BandPassFilter;
				case Audio.FilterType.Notch: return SharpDX.XAudio2.FilterType.NotchFilter;
				default: throw new ArgumentOutOfRangeException("ft", ft, null);
			}
		}

		public static FilterParameters ToXAudio2(this FilterParams? fp, int voiceSampleRate)
		{
			FilterParameters result;
			// A null setting becomes low-pass at frequency 1.0, the top of the range the other
			// branch clamps to.
			if (fp == null)
			{
				result.Type = SharpDX.XAudio2.FilterType.LowPassFilter;
				result.Frequency = 1.0f;
				result.OneOverQ = 1.0f;
			}
			else
			{
				result.Type = fp.Value.FilterType.ToXAudio2();
				// Example: 1000 Hz on a 44100 Hz voice gives 2·sin(π·1000/44100) ≈ 0.142.
				result.Frequency = (2 * Mathx.Sin(3.1415927f * fp.Value.Frequency / voiceSampleRate)).Clamp01();
				// Example: Q of 0.5 gives 2, clamped to 1.5.
				result.OneOverQ = (1.0f / fp.Value.QFactor).Clamp(0, 1.5f);
			}
			return result;
		}
	}
}
