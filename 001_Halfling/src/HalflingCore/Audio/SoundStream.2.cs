/*
 * Base for read-only, seekable decoded audio streams: sizes and duration derive from Length,
 * BytesPerSample, ChannelCount and Frequency, writing is rejected, and FromFile picks a decoder by
 * file extension.
 */
using System;
using System.IO;
using Halfling.Timing;

namespace Halfling.Audio
{
	public abstract partial class SoundStream : Stream
	{
		public sealed override bool CanRead => true;
		public sealed override bool CanSeek => true;
		public sealed override bool CanWrite => false;

		/// <summary>
		/// Counts samples across all channels; Length is cast to int before dividing.
		/// </summary>
		public int SampleCount => (int)Length / BytesPerSample;

		/// <summary>Sample bytes per block.</summary>
		public int BytesPerBlock => ChannelCount * BytesPerSample;

		/// <summary>Number of blocks that this sound stream can supply.</summary>
		public int BlockCount => (int)Length / BytesPerBlock;

		/// <summary>
		/// E.g. Length 176400 with 2 channels of 2 bytes gives 44100 blocks, which at Frequency
		/// 44100 is one second.
		/// </summary>
		public Time Duration => (Time)((float)BlockCount / Frequency);

		public sealed override void Flush() => throw new NotSupportedException();
		public sealed override void SetLength(long value) => throw new NotSupportedException();

		public sealed override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		public sealed override long Seek(long offset, SeekOrigin origin)
		{
			// Each case goes through the Position setter and returns the resulting Position.
			switch(origin)
			{
				case SeekOrigin.Begin:
					Position = offset;
					break;
				case SeekOrigin.Current:
					Position = (Position + offset);
					break;
				case SeekOrigin.End:
					Position = (Length + offset);
					break;
				default:
					throw new NotSupportedException($"Unknown {nameof(SeekOrigin)} '{origin}'.");
			}

			return Position;
		}

		public static SoundStream FromFile(string path)
		{
			// Matching ignores case, so .WAV works; an unknown extension throws
			// NotSupportedException.
			if(path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
				return new WavSoundStream(path);
			if(path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
				return new OggVorbisSoundStream(path);
			if(path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
				return new Mp3SoundStream(path);

			throw new NotSupportedException($"Could not determine {nameof(SoundStream)} type from '{path}'.");
		}
	}
}
