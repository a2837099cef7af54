namespace Halfling.Audio
{
	/// <summary>
	/// The kinds of filter that can be applied to sounds.
	/// </summary>
	public enum FilterType
	{
		LowPass,
		BandPass,
		HighPass,
		Notch,
		LowPassOnePole,
		HighPassOnePole,

		LowPassAmplify = LowPass,
		HighPassAmplify = HighPass,
		BandPassAmplify = BandPass,
	}
}
