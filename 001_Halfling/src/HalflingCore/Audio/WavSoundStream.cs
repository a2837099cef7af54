/*
 * Wraps NAudio's WaveFileReader as a SoundStream, taking channels, rate, sample size and encoding
 * from the file's WaveFormat and passing reads straight through. When built from a stream, it
 * closes that stream on dispose only if asked to.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace Halfling.Audio
{
	public sealed class WavSoundStream : SoundStream
	{
		private readonly Stream _stream;

		private readonly bool _closeStreamOnDispose;

		private readonly WaveFileReader _reader;

		public override long Length { get { return _reader.Length; } }

		public override long Position
		{
			get { return _reader.Position; }
			// Rounds down to a whole block; e.g. 16-bit stereo has 4-byte blocks, so 10 becomes 8.
			set { _reader.Position = (value / BytesPerBlock) * BytesPerBlock; }
		}

		public override int ChannelCount { get { return _reader.WaveFormat.Channels; } }

		public override int Frequency { get { return _reader.WaveFormat.SampleRate; } }

		/// <summary>
		/// Bits are converted to bytes, e.g. 24-bit gives 3.
		/// </summary>
		public override int BytesPerSample { get { return _reader.WaveFormat.BitsPerSample / 8; } }

		public override SoundStreamEncoding Encoding
		{
			get
			{
				// Only integer PCM and IEEE float map to an encoding; any other format throws when
				// this property is read.
				switch (_reader.WaveFormat.Encoding)
				{
				case WaveFormatEncoding.Pcm:
					return SoundStreamEncoding.Pcm;
				case WaveFormatEncoding.IeeeFloat:
					return SoundStreamEncoding.Float;
				default:
					throw new NotSupportedException(string.Format("WAV file encoding '{0}' is not supported.", _reader.WaveFormat.Encoding));
				}
			}
		}

		public WavSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			_stream = stream;
			_closeStreamOnDispose = closeStreamOnDispose;

			_reader = new WaveFileReader(stream);
		}

		public WavSoundStream(string path)
		{
			if (path == null) throw new ArgumentNullException("path");

			_reader = new WaveFileReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_reader.Dispose();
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
