using System.Collections.Generic;
using Halfling.Random;

namespace Halfling.Audio
{
	public abstract partial class AudioManager
	{
		#region Fields

		private readonly Rand _rand;

		#endregion

		#region Properties

		/// <summary>Gets the group that sounds play in when no group is given.</summary>
		public abstract AudioGroup DefaultAudioGroup { get; }

		/// <summary>Gets the factory of the sounds of this manager.</summary>
		public abstract SoundFactory Sounds { get; }

		#endregion

		#region Abstract Methods

		/// <summary>Handles the device's events and finished sounds; called once a frame.</summary>
		public abstract void HandleEvents();

		/// <summary>Creates an audio group under the given parent group (null for a top group).</summary>
		public abstract AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup);

		/// <summary>Plays a sound in the given group.</summary>
		public abstract SoundInstance Play(Sound sound, AudioGroup audioGroup, float volume = 1.0f, float speed = 1.0f, bool loop = false,
			FilterParams? filter = null);

		/// <summary>Adds the sound instances that are playing to the given list.</summary>
		public abstract void GetAllSoundInstances(IList<SoundInstance> instances);

		/// <summary>Gets text about the manager for the debug display.</summary>
		public abstract string GetDebugText();

		#endregion
	}
}
