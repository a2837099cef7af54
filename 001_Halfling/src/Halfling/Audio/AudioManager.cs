using System;
using Halfling.IO;
using Halfling.Messaging;
using Halfling.Random;
using Halfling.Threading;
using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	///   Manages audio functionality.
	///   All loading from file is done by the factories.
	///   They will construct a Sound, containing the audio data ready for playback, and return it
	///   to the manager. From there, the manager can play instances of that Sound.
	/// </summary>
	public abstract partial class AudioManager : IDisposable
	{
		protected AudioManager()
		{
			_rand = new FastRand();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		///   Plays a sound.
		///   The volume specifies how loud to play.
		///   The speed specifies what pitch to play.
		/// </summary>
		/// <param name="sound">The sound to play.</param>
		/// <param name="loop">Whether or not the sound is looped.</param>
		/// <param name="volume">Playback volume.</param>
		/// <param name="speed">Playback speed.</param>
		/// <returns>The SoundInstance that describes this play.</returns>
		public SoundInstance Play(Sound sound, float volume = 1, float speed = 1, bool loop = false, FilterParams? filter = null)
		{
			return Play(sound, DefaultAudioGroup, volume, speed, loop, filter);
		}

		public SoundInstance Play(ISoundEffect soundEffect, bool loop = false)
		{
			if(soundEffect == null) { return null; }
			var volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			var speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;

			return Play(soundEffect.Sound, volume, speed, loop, soundEffect.Filter);
		}

		public SoundInstance Play(ISoundEffect soundEffect, AudioGroup audioGroup, bool loop = false)
		{
			if(soundEffect == null) { return null; }
			var volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			var speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;

			return Play(soundEffect.Sound, audioGroup, volume, speed, loop, soundEffect.Filter);
		}
	}
}
