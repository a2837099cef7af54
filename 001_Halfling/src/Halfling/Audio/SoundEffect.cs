/*
 * Gives sound effects value equality over their sound, compared by reference, and their volume and
 * speed ranges; Filter plays no part.
 */
using System;
using System.Runtime.CompilerServices;
using Halfling.Developer;
using Halfling.Developer.Editing;
using Halfling.Math;
using Halfling.Serialization;

namespace Halfling.Audio
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class SoundEffect
    {
        public override bool Equals(object obj)
		{
			return obj is SoundEffect soundEffect && Equals(soundEffect);
		}

        public bool Equals(SoundEffect soundEffect)
		{
			// An effect with a null Sound equals nothing, itself included.
			return
				Sound != null && ReferenceEquals(Sound, soundEffect.Sound) &&
				VolumeRange.Equals(soundEffect.VolumeRange) &&
				SpeedRange.Equals(soundEffect.SpeedRange)
			;
		}

        public override int GetHashCode()
		{
			// Unchecked lets the 17/23 combination wrap on overflow instead of throwing.
			unchecked
			{
				var hash = 17;
				hash = hash * 23 + (Sound?.GetHashCode() ?? 0);
				hash = hash * 23 + VolumeRange.GetHashCode();
				hash = hash * 23 + SpeedRange.GetHashCode();
				return hash;
			}
		}
    }
}
