/*
 * Base for DirectSound-backed sounds. Subclasses create and drop instances, and static helpers
 * build buffer descriptions and turn linear volume into buffer attenuation.
 */
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using SysMath = System.Math;

namespace Halfling.Audio
{
	internal abstract class WDXSound : Sound
	{
		internal abstract WDXSoundInstance Play(float volume, float speed, bool loop, WDXAudioGroup audioGroup);

		internal abstract void RemoveInstance(WDXSoundInstance instance);

		internal WDXSound(AbsolutePath filepath)
			: base(filepath)
		{
		}

		internal static SoundBufferDescription GetBufDesc(SoundStream stream, int size)
		{
			// The buffer allows frequency, pan, volume and position-notify control, and its format
			// takes rate, bits (bytes per sample times 8) and channels from the stream.
			return new SoundBufferDescription
			{
				Flags = (BufferFlags.ControlFrequency | BufferFlags.ControlPan | BufferFlags.ControlVolume | BufferFlags.ControlPositionNotify),
				Format = new WaveFormat(stream.Frequency, stream.BytesPerSample * 8, stream.ChannelCount),
				BufferBytes = size,
				AlgorithmFor3D = System.Guid.Empty
			};
		}

		internal static int GetAttenuation(float volume)
		{
			// 2000 * log10 gives hundredths of a decibel: 1 gives 0, 0.5 gives -602, 0.01 gives
			// -4000. Volumes under 0.00001 are clamped to -10000, and volumes above 1 are clamped
			// to 0.
			int result = (int)(2000.0 * SysMath.Log10(volume));
			if (result < -10000)
			{
				result = -10000;
			}
			if (result > 0)
			{
				result = 0;
			}
			return result;
		}
	}
}
