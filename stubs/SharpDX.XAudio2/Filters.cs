// Stand-in for SharpDX.XAudio2 4.0.1 (FilterType, FilterParameters), which no registry serves.
namespace SharpDX.XAudio2
{
	public enum FilterType
	{
		LowPassFilter = 0,
		BandPassFilter = 1,
		HighPassFilter = 2,
		NotchFilter = 3,
		LowPassOnePoleFilter = 4,
		HighPassOnePoleFilter = 5,
	}

	public struct FilterParameters
	{
		public FilterType Type;
		public float Frequency;
		public float OneOverQ;
	}
}
