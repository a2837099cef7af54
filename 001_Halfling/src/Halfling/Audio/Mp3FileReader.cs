using System.IO;
using NAudio.Wave;

namespace Halfling.Audio
{
	/// <summary>
	/// The MP3 reader Mp3SoundStream opens: NAudio.Core's frame reader with the ACM frame decompressor of NAudio.WinMM
	/// (the pair NAudio's own Mp3FileReader is made of). ACM exists on Windows only; elsewhere opening an MP3 fails.
	/// </summary>
	internal sealed class Mp3FileReader : Mp3FileReaderBase
	{
		public Mp3FileReader(Stream inputStream)
			: base(inputStream, CreateAcmFrameDecompressor)
		{
		}

		public Mp3FileReader(string mp3FileName)
			: base(mp3FileName, CreateAcmFrameDecompressor)
		{
		}

		private static IMp3FrameDecompressor CreateAcmFrameDecompressor(WaveFormat mp3Format)
		{
			return new AcmMp3FrameDecompressor(mp3Format);
		}
	}
}
