/*
 * Adapts a Vorbis decoder to SoundStream, exposing decoded audio as 16-bit PCM bytes. Length and
 * Position are byte counts converted from the reader's sample counts through BytesPerBlock. Read
 * decodes floats into a fixed scratch buffer and writes each one as a clamped short into the
 * caller's buffer.
 */
using System;
using System.IO;
using NVorbis;

namespace Halfling.Audio
{
	public sealed partial class OggVorbisSoundStream : SoundStream
	{
		/// <summary>
		/// For example, 44100 samples in stereo at 2 bytes per sample gives 44100 × 4 = 176400
		/// bytes.
		/// </summary>
		public override long Length => _reader.TotalSamples * BytesPerBlock;

		public override long Position
		{
			get => _reader.DecodedPosition * BytesPerBlock;

			set
			{
				if (value < 0 || value >= Length)
					throw new ArgumentOutOfRangeException(nameof(value), $"Setting position of {nameof(OggVorbisSoundStream)} to {value}. Length is {Length}.");

				// HACK: = value / BytesPerBlock will result in loss of precision for things that need that value.
				_reader.DecodedPosition = value / BytesPerBlock;
			}
		}

		public override int ChannelCount => _reader.Channels;

		public override int Frequency => _reader.SampleRate;

		public override int BytesPerSample => 2;

		public override SoundStreamEncoding Encoding => SoundStreamEncoding.Pcm;

		public OggVorbisSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			_floatBuf = new float[FLOAT_BUF_LENGTH];

			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			_reader = new VorbisReader(stream, closeStreamOnDispose);
		}

		public OggVorbisSoundStream(string path)
		{
			_floatBuf = new float[FLOAT_BUF_LENGTH];

			if (path == null)
				throw new ArgumentNullException(nameof(path));

			_reader = new VorbisReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_reader.Dispose();

			base.Dispose(disposing);
		}

		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			// Bytes are converted to float slots, capped at the scratch buffer size, so one Read
			// can return fewer bytes than asked. A count of 10 gives 5 floats.
			int floatsToRead = Mathx.Min(count / BytesPerSample, FLOAT_BUF_LENGTH);
			floatsToRead = _reader.ReadSamples(_floatBuf, 0, floatsToRead);

			fixed(byte* bytePtr = buffer)
			{
				short* shortPtr = (short*)(bytePtr + offset);
				for(int i = 0; i < floatsToRead; i++)
					shortPtr[i] = Mathx.Clamp((short)(_floatBuf[i] * short.MaxValue), short.MinValue, short.MaxValue);
			}

			// This is the number of bytes written, which is zero once the reader has no more
			// samples.
			return floatsToRead * BytesPerSample;
		}
	}
}
