using Halfling.Events;
using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	///   Represents an instance of a Sound, that is, one play through of the sound.
	/// </summary>
	public abstract class SoundInstance
	{
		protected SoundInstance()
		{
		}
	}
}
