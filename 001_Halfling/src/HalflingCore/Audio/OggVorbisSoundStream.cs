/*
 * Decodes Ogg Vorbis through NVorbis's VorbisReader and presents it as a 16-bit PCM SoundStream.
 * Byte lengths and positions are the reader's per-channel sample counts times BytesPerBlock, and
 * Read converts decoded float samples into signed 16-bit values in the caller's buffer.
 */
using System;
using System.IO;
using NVorbis;

namespace Halfling.Audio
{
	public sealed partial class OggVorbisSoundStream : SoundStream
	{
		private readonly VorbisReader _reader;

		public override long Length { get { return _reader.TotalSamples * BytesPerBlock; } }

		public override long Position
		{
			get { return _reader.DecodedPosition * BytesPerBlock; }
			set
			{
				if (value < 0 || value >= Length)
					throw new ArgumentOutOfRangeException("value", $"Setting position of {nameof(OggVorbisSoundStream)} to {value}. Length is {Length}.");

				// The byte offset is divided down to a block index; e.g. stereo has 4 bytes per
				// block, so byte 10 seeks to block 2.
				_reader.DecodedPosition = (value / BytesPerBlock);
			}
		}

		public override int ChannelCount { get { return _reader.Channels; } }

		public override int Frequency { get { return _reader.SampleRate; } }

		public override int BytesPerSample { get { return 2; } } // Samples are always converted to 16 bit PCM.

		public override SoundStreamEncoding Encoding { get { return SoundStreamEncoding.Pcm; } }

		private readonly float[] _floatBuf = new float[FLOAT_BUF_LENGTH];

		public OggVorbisSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			_reader = new VorbisReader(stream, closeStreamOnDispose);
		}

		public OggVorbisSoundStream(string path)
		{
			if (path == null) throw new ArgumentNullException("path");

			_reader = new VorbisReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _reader.Dispose();
			base.Dispose(disposing);
		}

		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			// count is in bytes at 2 bytes per sample, so 4096 bytes asks for 2048 samples, capped
			// at the float buffer's length.
			int sampleCount = Mathx.Min(count / BytesPerSample, FLOAT_BUF_LENGTH);
			sampleCount = _reader.ReadSamples(_floatBuf, 0, sampleCount); // reads into float[] buffer

			fixed (byte* rawBuf = buffer)
			{
				var shortBuf = (short*)(rawBuf + offset);
				for (int i = 0; i < sampleCount; ++i)
					shortBuf[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, _floatBuf[i] * short.MaxValue));
			}		
			
			// The return value is in bytes, two per sample actually decoded.
			return sampleCount * BytesPerSample;
		}
	}
}
