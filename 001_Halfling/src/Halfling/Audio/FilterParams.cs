using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Audio
{
	/// <summary>
	/// A set of parameters for a Filter.
	/// An instance of <see cref="FilterParams"/> can be passed to <see cref="SoundInstance.SetFilter(FilterParams?)"/> and
	/// <see cref="SoundInstance.SetStackingFilter(FilterParams?)"/> to change the filter being applied.
	/// 
	/// This struct is immutable.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial struct FilterParams
	{
		public FilterParams(FilterType filterType, int frequency, float qFactor)
		{
			FilterType = filterType;
			Frequency = frequency;
			QFactor = qFactor;
		}


		/// <summary>
		/// A low-pass filter.
		/// </summary>
		public static FilterParams LowPass(int frequency)
		{
			return new FilterParams(FilterType.LowPass, frequency, 0.0F);
		}

		/// <summary>
		/// A low-pass filter with a resonance boost.
		/// </summary>
		public static FilterParams LowPassAmplify(int frequency, float qFactor)
		{
			return new FilterParams(FilterType.LowPassAmplify, frequency, qFactor);
		}

		/// <summary>
		/// A high-pass filter.
		/// </summary>
		public static FilterParams HighPass(int frequency)
		{
			return new FilterParams(FilterType.HighPass, frequency, 0.0F);
		}

		/// <summary>
		/// A high-pass filter with a resonance boost.
		/// </summary>
		public static FilterParams HighPassAmplify(int frequency, float qFactor)
		{
			return new FilterParams(FilterType.HighPassAmplify, frequency, qFactor);
		}

		/// <summary>
		/// A band-pass filter with a resonance boost.
		/// </summary>
		public static FilterParams BandPassAmplify(int frequency, float qFactor)
		{
			return new FilterParams(FilterType.BandPassAmplify, frequency, qFactor);
		}

		/// <summary>
		/// A notch filter with a resonance boost.
		/// </summary>
		public static FilterParams Notch(int frequency, float qFactor)
		{
			return new FilterParams(FilterType.Notch, frequency, qFactor);
		}


		public bool Equals(FilterParams other)
		{
			return FilterType == other.FilterType &&
				   (Frequency == other.Frequency) &&
				   QFactor.Equals(other.QFactor);
		}

		public override bool Equals(object obj)
		{
			return (obj is FilterParams fp) && Equals(fp);
		}
		public override int GetHashCode()
		{
			int hash = (int)FilterType;
			hash = (hash * 397) ^ Frequency.GetHashCode();
			hash = (hash * 397) ^ QFactor.GetHashCode();
			return hash;
		}

		public static bool operator ==(FilterParams fp1, FilterParams fp2) { return fp1.Equals(fp2); }
		public static bool operator !=(FilterParams fp1, FilterParams fp2) { return !fp1.Equals(fp2); }
	}
}
