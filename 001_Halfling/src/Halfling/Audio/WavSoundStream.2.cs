/*
 * Adapts an NAudio WaveFileReader to SoundStream, passing length, position, format queries and
 * reads straight through to the reader.
 */
using System;
using System.IO;

using NAudio.Wave;

namespace Halfling.Audio
{
	/// <summary>
	/// A <see cref="SoundStream"/> implementation based on a WAV stream.
	/// </summary>
	public sealed partial class WavSoundStream : SoundStream
	{
		public override long Length => _reader.Length;
		public override long Position
		{
			get => _reader.Position;
			// Rounds down to a whole block, so with 4 bytes per block a request for 10 seeks to 8.
			set => _reader.Position = (value / BytesPerBlock) * BytesPerBlock;
		}

		public override int ChannelCount => _reader.WaveFormat.Channels;
		public override int Frequency => _reader.WaveFormat.SampleRate;
		/// <summary>
		/// For 16-bit audio this gives 2.
		/// </summary>
		public override int BytesPerSample => _reader.WaveFormat.BitsPerSample / 8;


		public WavSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));

			_stream = stream;
			_closeStreamOnDispose = closeStreamOnDispose;
			_reader = new WaveFileReader(stream);
		}
		/// <summary>
		/// Here the reader opens the file itself, and this constructor neither stores a caller
		/// stream nor sets _closeStreamOnDispose.
		/// </summary>
		public WavSoundStream(string path)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			_reader = new WaveFileReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_reader.Dispose();
				// Only a stream passed to the first constructor with closeStreamOnDispose set is
				// closed here.
				if (_closeStreamOnDispose) _stream.Close();
			}
			base.Dispose(disposing);
		}


		public override int Read(byte[] buffer, int offset, int count)
		{
			return _reader.Read(buffer, offset, count);
		}
	}
}
