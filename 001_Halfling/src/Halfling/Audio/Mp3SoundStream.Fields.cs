/*
 * Holds the source stream, whether disposing closes it, and the Mp3FileReader built on it.
 */
using System.IO;

namespace Halfling.Audio
{
	public sealed partial class Mp3SoundStream
	{
		#region Fields

		private readonly Stream _stream;
		private readonly bool _closeStreamOnDispose;
		private readonly Mp3FileReader _reader;

		#endregion
	}
}
