using Halfling.Timing;

namespace Halfling.Audio
{
	public abstract partial class Sound
	{
		/// <summary>Gets what the sound was created from.</summary>
		public CreationParameters CreateParams { get; private set; }

		/// <summary>Gets the length of the sound.</summary>
		public abstract Time Duration { get; }

		public partial class CreationParameters
		{
			public Halfling.IO.AbsolutePath FilePath { get; private set; }

			public StreamingMode StreamingMode { get; private set; }
		}
	}
}
