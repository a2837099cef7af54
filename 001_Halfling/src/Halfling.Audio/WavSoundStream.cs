/*
 * Reads WAV audio through NAudio's WaveFileReader. It passes the reader's bytes through unchanged
 * and only aligns seeks to whole blocks.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace Halfling.Audio
{
	public sealed partial class WavSoundStream : SoundStream
	{
		public override long Length { get { return _reader.Length; } }
		public override long Position
		{
			get { return _reader.Position; }
			set
			{
				// ensure position is aligned
				_reader.Position = (value / BytesPerBlock) * BytesPerBlock;
			}
		}

		public override int ChannelCount { get { return _reader.WaveFormat.Channels; } }
		public override int Frequency { get { return _reader.WaveFormat.SampleRate; } }
		/// <summary>
		/// Example: 16-bit audio gives 2.
		/// </summary>
		public override int BytesPerSample { get { return _reader.WaveFormat.BitsPerSample / 8; } }

		public WavSoundStream(System.IO.Stream stream, bool closeStreamOnDispose)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			_stream = stream;
			// The path constructor never sets this flag, so Dispose closes _stream only when a
			// caller's stream was passed with the flag set.
			_closeStreamOnDispose = closeStreamOnDispose;
			_reader = new WaveFileReader(stream);
		}
		public WavSoundStream(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			_reader = new WaveFileReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_reader.Dispose();
				if (_closeStreamOnDispose)
					_stream.Close();
			}
			base.Dispose(disposing);
		}

		#region Reading
		public override int Read(byte[] buffer, int offset, int count)
		{
			return _reader.Read(buffer, offset, count);
		}
		#endregion
	}
}
