/*
 * Value equality for sound effects: two are equal when they share a non-null Sound and have equal
 * volume and speed ranges. The hash combines the same three parts.
 */
using Halfling.Serialization;

namespace Halfling.Audio
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class SoundEffect : ISoundEffect
	{
		public override bool Equals(object obj)
		{
			var other = obj as SoundEffect;
			return other != null && Equals(other);
		}

		public bool Equals(SoundEffect soundEffect)
		{
			// Filter is not part of equality.
			return Sound != null
			&&     Sound == soundEffect.Sound
			&&     VolumeRange.Equals(soundEffect.VolumeRange)
			&&     SpeedRange.Equals(soundEffect.SpeedRange);
		}

		public override int GetHashCode()
		{
			unchecked // disable overflow check since "overflow" is intended
			{
				int ret = 17;
				ret = ret * 23 + (Sound?.GetHashCode() ?? 0);
				ret = ret * 23 + VolumeRange.GetHashCode();
				ret = ret * 23 + SpeedRange.GetHashCode();
				return ret;
			}
		}
	}
}
