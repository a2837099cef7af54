/*
 * Base for audio backends that routes its convenience Play overloads into the backend's
 * group-aware Play. The sound-effect overloads work out volume and speed first. A ranged value is
 * drawn from the range by _rand, and a fixed one uses the range's Min. The effect's sound and
 * filter are then passed along.
 */
using System;
using Halfling.Collections;
using Halfling.Developer;
using Halfling.IO;
using Halfling.Pooling;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Audio
{
	public abstract partial class AudioManager : IDisposable
	{
		protected AudioManager()
		{
			_rand = new FastRand();
		}

		public void Dispose() => Dispose(true);
		protected virtual void Dispose(bool disposing) { }

		/// <summary>
		/// Without a group argument, the sound plays on DefaultAudioGroup.
		/// </summary>
		public SoundInstance Play(Sound sound, float volume = 1.0f, float speed = 1.0f, bool loop = false, FilterParams? filter = null) => Play(sound, DefaultAudioGroup, volume, speed, loop, filter);
		public SoundInstance Play(ISoundEffect soundEffect, bool loop = false)
		{
			// A null effect yields a null instance rather than an exception.
			if(soundEffect == null)
				return null;

			// For example, a fixed volume range of 1.0 plays at 1.0, while a ranged one gives a
			// different draw on each call.
			float vol = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			float speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;

			return Play(soundEffect.Sound, vol, speed, loop, soundEffect.Filter);
		}

		public SoundInstance Play(ISoundEffect soundEffect, AudioGroup audioGroup, bool loop = false)
		{
			if(soundEffect == null)
				return null;

			float vol = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			float speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;

			return Play(soundEffect.Sound, audioGroup, vol, speed, loop, soundEffect.Filter);
		}
	}
}
