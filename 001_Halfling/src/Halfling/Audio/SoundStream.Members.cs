namespace Halfling.Audio
{
	public abstract partial class SoundStream
	{
		/// <summary>Gets the number of bytes of one sample of one channel.</summary>
		public abstract int BytesPerSample { get; }

		/// <summary>Gets the number of channels.</summary>
		public abstract int ChannelCount { get; }

		/// <summary>Gets the number of blocks per second.</summary>
		public abstract int Frequency { get; }

		/// <summary>Gets how the samples are encoded.</summary>
		public virtual SoundStreamEncoding Encoding => SoundStreamEncoding.Pcm;
	}

	/// <summary>How the samples of a sound stream are encoded.</summary>
	public enum SoundStreamEncoding
	{
		Pcm,
		Float,
	}
}
