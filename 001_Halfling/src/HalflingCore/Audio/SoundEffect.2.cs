/*
 * A serializable pairing of a sound with volume and speed ranges. Equality compares the sound by
 * reference and the ranges by value, and ignores the filter.
 */
using System;
using Halfling.Serialization;

namespace Halfling.Audio
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class SoundEffect : ISoundEffect
	{
		/// <summary>
		/// Only the serializer uses this constructor.
		/// </summary>
		[SerializerConstructor]
		private SoundEffect()
		{
		}

		public override bool Equals(object obj) => obj is SoundEffect se && Equals(se);
		/// <summary>
		/// An effect whose Sound is null never equals anything, itself included.
		/// </summary>
		public bool Equals(SoundEffect soundEffect) => Sound != null && ReferenceEquals(Sound, soundEffect.Sound) && VolumeRange.Equals(soundEffect.VolumeRange) && SpeedRange.Equals(soundEffect.SpeedRange);

		public override int GetHashCode() => unchecked((((17 * 23 + (Sound?.GetHashCode() ?? 0)) * 23 + VolumeRange.GetHashCode()) * 23 + SpeedRange.GetHashCode()));
	}
}
