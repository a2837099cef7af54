using Halfling.Serialization;

namespace Halfling.Audio
{
	public partial struct FilterParams
	{
		[Serialize]
		public FilterType FilterType { get; private set; }

		/// <summary>Gets the cut-off or center frequency, in hertz.</summary>
		[Serialize]
		public int Frequency { get; private set; }

		/// <summary>Gets the Q factor (sharpness) of the filter.</summary>
		[Serialize(Optional = true)]
		public float QFactor { get; private set; }
	}
}
