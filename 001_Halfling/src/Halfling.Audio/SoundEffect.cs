using Halfling.Serialization;

namespace Halfling.Audio
{
	/// <summary>
	/// A sound with a preset volume range and speed range.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public class SoundEffect : ISoundEffect
	{
		/// <summary>
		/// The Sound that is played by this SoundEffect.
		/// </summary>
		[Serial(Optional = true)]
		public Sound Sound { get; set; }

		/// <summary>
		/// The volume range. A range of {0.0f, 0.0f} muffles the sound completely, {1.0f, 1.0f} plays the default sound, {2.0f, 2.0f} doubles the volume of the sound.
		/// <p/>Default is {1.0, 1.0}.
		/// </summary>
		[Serial(Optional = true, AlternateAliases = new string[] { "Volume" })]
		public Range<float> VolumeRange { get; set; } = 1f;
		/// <summary>
		/// The speed range. A range of 1.0 plays the sound normally, 2.0 plays it twice as fast. Speeds of 0.0 or less may throw an ArgumentOutOfRange exception on certain platforms.
		/// <p/>Default is {1.0, 1.0}.
		/// </summary>
		[Serial(Optional = true, AlternateAliases = new string[] { "Speed" })]
		public Range<float> SpeedRange { get; set; } = 1f;

		public FilterParams? Filter { get; set; }

		#region Equals and GetHashCode
		public override bool Equals(object obj)
		{
			SoundEffect se = obj as SoundEffect;
			return se != null && Equals(se);
		}

		public bool Equals(SoundEffect soundEffect)
		{
			return !ReferenceEquals(soundEffect, null) && ReferenceEquals(Sound, soundEffect.Sound) && VolumeRange == soundEffect.VolumeRange && SpeedRange == soundEffect.SpeedRange;
		}

		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + (Sound?.GetHashCode() ?? 0);
			hash = hash * 23 + VolumeRange.GetHashCode();
			hash = hash * 23 + SpeedRange.GetHashCode();
			return hash;
		}

		public static bool operator == (SoundEffect e1, SoundEffect e2)
		{
			if (!ReferenceEquals(e1, null))
				return e1.Equals(e2);
			return ReferenceEquals(e2, null);
		}
		public static bool operator != (SoundEffect e1, SoundEffect e2)
		{
			return !(e1 == e2);
		}
		#endregion
	}
}
