using NVorbis;

namespace Halfling.Audio
{
	public sealed partial class OggVorbisSoundStream
	{
		/// <summary>The number of samples decoded at a time.</summary>
		private const int FLOAT_BUF_LENGTH = 4096;

		private readonly VorbisReader _reader;
		private readonly float[] _floatBuf;
	}
}
