/*
 * Sound for the silent backend that keeps only its creation parameters and duration. Playing it
 * takes a pooled instance from the manager and starts it.
 */
using Halfling.Timing;
using Halfling.IO;

namespace Halfling.Audio.Null
{
	internal class NullSound : Sound
	{
		public NullSound(AbsolutePath filepath, StreamingMode streamingMode, float duration)
			: base(new Sound.CreationParameters(filepath, streamingMode))
		{
			Duration = duration;
		}

		internal NullSoundInstance Play(NullAudioManager aud, float volume, float speed, bool loop, NullAudioGroup audioGroup)
		{
			NullSoundInstance instance = aud.AllocNullSoundInstance();
			instance.InitAndPlay(this, volume, speed, loop, audioGroup);
			return instance;
		}
	}
}
