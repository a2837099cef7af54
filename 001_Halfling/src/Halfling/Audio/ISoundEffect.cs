namespace Halfling.Audio
{
	/// <summary>
	/// Something that can be played as a sound: a sound, with volume and speed ranges and a filter.
	/// </summary>
	[Serialization.DeserializeAs(typeof(SoundEffect))]
	public interface ISoundEffect
	{
		Sound Sound { get; }

		Range<float> VolumeRange { get; }

		Range<float> SpeedRange { get; }

		FilterParams? Filter { get; }
	}
}
