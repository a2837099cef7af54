/*
 * Common base for DirectSound sound instances: keeps the audio group given at construction and
 * declares hooks for reapplying group volume and speed, polling for completion and raising events.
 */
using Halfling.Timing;

namespace Halfling.Audio
{
	internal abstract class WDXSoundInstance : SoundInstance
	{
		internal abstract void UpdateBufferVolume();

		internal abstract void UpdateBufferSpeed();

		internal abstract bool CheckStopped();

		internal abstract void InvokeEvents();

		public override AudioGroup AudioGroup
		{
			get;
		}

		protected WDXSoundInstance(WDXAudioGroup audioGroup)
		{
			AudioGroup = audioGroup;
		}

		internal virtual void Update()
		{
		}
	}
}
