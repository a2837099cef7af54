using System;
using System.IO;
using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	///   Represents a PCM sound stream.
	/// </summary>
	public abstract partial class SoundStream : Stream
	{
		public sealed override bool CanRead
		{
			get { return true; }
		}

		public sealed override bool CanSeek
		{
			get { return true; }
		}

		public sealed override bool CanWrite
		{
			get { return false; }
		}

		/// <summary>
		///   Gets the number of samples in the sound stream.
		/// </summary>
		public int SampleCount
		{
			get
			{
				return (int)Length / BytesPerSample;
			}
		}

		/// <summary>
		///   Gets the number of bytes per block.
		///   A block is all of the samples for each channel at a given instant in time.
		/// </summary>
		public int BytesPerBlock
		{
			get
			{
				return ChannelCount * BytesPerSample;
			}
		}

		/// <summary>
		///   Gets the number of blocks in the stream.
		/// </summary>
		public int BlockCount
		{
			get
			{
				return (int)Length / BytesPerBlock;
			}
		}

		/// <summary>
		///   Gets the duration of playback for the entire stream.
		/// </summary>
		public Time Duration
		{
			get
			{
				return (float)BlockCount / Frequency;
			}
		}

		public sealed override void Flush()
		{
			throw new NotSupportedException();
		}

		public sealed override void SetLength(long value)
		{
				throw new NotSupportedException();
		}

		public sealed override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public sealed override long Seek(long offset, SeekOrigin origin)
		{
			switch(origin)
			{
			case SeekOrigin.Begin: Position = offset; break;
			case SeekOrigin.Current: Position = Position + offset; break;
			case SeekOrigin.End: Position = Length + offset; break;
			default: throw new NotSupportedException($"Unknown {nameof(SeekOrigin)} '{origin}'.");
			}
			return Position;
		}

		public static SoundStream FromFile(string path)
		{
			if(path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) { return new WavSoundStream(path); }
			if(path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase)) { return new OggVorbisSoundStream(path); }
			if(path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)) { return new Mp3SoundStream(path); }

			throw new NotSupportedException($"Could not determine {nameof(SoundStream)} type from '{path}'.");
		}
	}
}
