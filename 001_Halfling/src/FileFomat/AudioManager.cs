using System;
using Halfling.Random;

namespace Halfling.Audio
{
	/// <summary>
	/// The <see cref="AudioManager"/> partial class contains common functions for all platform-specific AudioManager
	/// implementations. This class also defines the minimum public interface all AudioManager implementations must
	/// support, although concrete AudioManagers may implement additional functionality outside this support.
	/// </summary>
	public abstract partial class AudioManager : IDisposable
	{
		private FastRand _rand;

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		
		}

		/// <summary>
		/// Plays the specified <see cref="Sound"/>, applying the specified transformations to it.
		/// NOTE: Sounds played by calling this function will be played in <see cref="AudioManager.DefaultAudioGroup"/>.
		/// </summary>
		/// <param name="sound">The <see cref="Sound"/> to be played.</param>
		/// <param name="volume">How loud the sound is played. 0.0 means silent and 1.0 means as loud as possible.</param>
		/// <param name="speed">How fast the sound is played. 1.0 means normal speed, and 0.0 means not at all.</param>
		/// <param name="loop">True if the sound should loop forever, false if it should play only once.</param>
		/// <param name="filter"> The filter to use. Pass null here for no filtering.</param>
		public SoundInstance Play(Sound sound, float volume = 1.0f, float speed = 1.0f, bool loop = false, FilterParams? filter = null)
		{
			return Play(sound, DefaultAudioGroup, volume, speed, loop, filter);
		}

		/// <summary>
		/// Plays the specified <see cref="ISoundEffect"/>, applying the transformations and randomizations indicated in
		/// <see cref="ISoundEffect.VolumeRange"/> and <see cref="ISoundEffect.SpeedRange"/>.
		/// NOTE: Sounds played by calling this function will be played in <see cref="AudioManager.DefaultAudioGroup"/>.
		/// </summary>
		/// <param name="soundEffect">The <see cref="ISoundEffect"/> to be played.</param>
		/// <param name="loop">True if the sound should loop forever, false if it should play only once.</param>
		public SoundInstance Play(ISoundEffect soundEffect, bool loop = false)
		{
			if (soundEffect == null) return null;

			float volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			float speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;

			return Play(soundEffect.Sound, volume, speed, loop, soundEffect.Filter);
		}

		/// <summary>
		/// Plays the specified <see cref="ISoundEffect"/>, applying the transformations and randomizations indicated in
		/// <see cref="ISoundEffect.VolumeRange"/> and <see cref="ISoundEffect.SpeedRange"/>.
		/// </summary>
		/// <param name="soundEffect">The <see cref="ISoundEffect"/> to be played.</param>
		/// <param name="audioGroup">The <see cref="AudioGroup"/> to play the sound under. Pass null for the default group.</param>
		/// <param name="loop">True if the sound should loop forever, false if it should play only once.</param>
		public SoundInstance Play(ISoundEffect soundEffect, AudioGroup audioGroup, bool loop = false)
		{
			if (soundEffect == null) return null;

			float volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			float speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;

			return Play(soundEffect.Sound, audioGroup, volume, speed, loop, soundEffect.Filter);
		}

		protected AudioManager()
		{
			_rand = new FastRand();
		}
	}
}
