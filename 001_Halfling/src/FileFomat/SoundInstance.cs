using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	/// A SoundInstance is created when sounds are played. A SoundInstance allows you to query and manipulate the state of
	/// the playing sound as well as stopping it.
	/// Note: SoundInstances may be recycled after being stopped. You should only keep a reference to a SoundInstance for
	/// as long as the sound is playing, and no longer.
	/// </summary>
	public abstract class SoundInstance
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SoundInstance"/> class.
		/// </summary>
		protected SoundInstance()
		{
		}
	}
}
