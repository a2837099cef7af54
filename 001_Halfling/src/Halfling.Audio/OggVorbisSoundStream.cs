/*
 * Decodes Ogg Vorbis through NVorbis's VorbisReader into interleaved 16-bit PCM bytes. Length and
 * Position convert between the reader's per-channel sample counts and byte offsets through
 * BytesPerBlock.
 */
using System;
using System.IO;
using NVorbis;

namespace Halfling.Audio
{
	public sealed partial class OggVorbisSoundStream : SoundStream
	{
		public override long Length { get { return _reader.TotalSamples * BytesPerBlock; } }
		public override long Position
		{
			// Example: with 2 channels BytesPerBlock is 4, so sample 10 is byte 40.
			get { return _reader.DecodedPosition * BytesPerBlock; }
			set
			{
				// ensure position is aligned
				_reader.DecodedPosition = value / BytesPerBlock;
			}
		}
		public override int ChannelCount { get { return _reader.Channels; } }
		public override int Frequency { get { return _reader.SampleRate; } }
		public override int BytesPerSample { get { return 2; } }

		public OggVorbisSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			_floatBuf = new float[FLOAT_BUF_LENGTH];
			if (stream == null)
				throw new ArgumentNullException("stream");
			_reader = new VorbisReader(stream, closeStreamOnDispose);
		}
		public OggVorbisSoundStream(string path)
		{
			_floatBuf = new float[FLOAT_BUF_LENGTH];
			if (path == null)
				throw new ArgumentNullException("path");
			_reader = new VorbisReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_reader.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Reading
		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			// Each float becomes one 2-byte short, and one call decodes at most FLOAT_BUF_LENGTH
			// floats.
			int numFloatsRequested = System.Math.Min(count / BytesPerSample, FLOAT_BUF_LENGTH);

			int floatsActuallyRead = 0;
			floatsActuallyRead = _reader.ReadSamples(_floatBuf, 0, numFloatsRequested);
			fixed (byte* buf = buffer)
			{
				short* shortBuf = (short*)(buf + offset);
				for (int i = 0; i < floatsActuallyRead; i++)
				{
					// Example: 0.5 becomes 16383. Values beyond ±1 are clamped to the short range.
					shortBuf[i] = (short)Mathx.Clamp(_floatBuf[i] * short.MaxValue, short.MinValue, short.MaxValue);
				}
			}
			// This can be less than count at the end of the data or when count exceeds the buffer.
			return floatsActuallyRead * BytesPerSample;
		}
		#endregion
	}
}
