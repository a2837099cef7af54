/*
 * Base for read-only, seekable PCM streams. Subclasses supply Length, Position and the format
 * fields, and this class derives the sample, block and duration figures from them. Writing,
 * flushing and resizing throw. FromFile chooses the decoder from the file extension.
 */
using System;
using System.IO;

namespace Halfling.Audio
{
	public abstract partial class SoundStream : Stream
	{
		/// <summary>
		/// ALWAYS returns TRUE.
		/// </summary>
		public sealed override bool CanRead { get { return true; } }
		/// <summary>
		/// ALWAYS returns TRUE.
		/// </summary>
		public sealed override bool CanSeek { get { return true; } }
		/// <summary>
		/// ALWAYS returns FALSE.
		/// </summary>
		public sealed override bool CanWrite { get { return false; } }
		public int SampleCount { get { return (int)Length / BytesPerSample; } }
		/// <summary>
		/// A block is one sample for every channel.
		/// </summary>
		public int BytesPerBlock { get { return ChannelCount * BytesPerSample; } }
		public int BlockCount { get { return (int)Length / BytesPerBlock; } }
		/// <summary>
		/// Example: Length 176400 with 2 channels of 2 bytes gives 4-byte blocks, 44100 blocks, and
		/// at 44100 Hz a Duration of 1 second.
		/// </summary>
		public Timing.Time Duration { get { return BlockCount / ((float)Frequency); } }

		#region Sound streaming / decoding
		/// <summary>
		/// ALWAYS throws a NotSupportedException.
		/// </summary>
		public sealed override void Flush()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// ALWAYS throws a NotSupportedException.
		/// </summary>
		public sealed override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// ALWAYS throws a NotSupportedException.
		/// </summary>
		public sealed override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Every origin is turned into an absolute position.
		/// </summary>
		public sealed override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					Position = offset;
					break;
				case SeekOrigin.Current:
					Position = Position + offset;
					break;
				case SeekOrigin.End:
					Position = Length + offset;
					break;
				default:
					throw new NotSupportedException(String.Format("Unknown {0} '{1}'.", nameof(SeekOrigin), origin));
			}
			// Position is read back because subclass setters may round the request down to a block
			// boundary.
			return Position;
		}

		public static SoundStream FromFile(string path)
		{
			// The extension check ignores case. Any other extension throws NotSupportedException.
			if (path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
				return new WavSoundStream(path);
			else if (path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
				return new OggVorbisSoundStream(path);
			else if (path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
				return new Mp3SoundStream(path);
			else
				throw new NotSupportedException(String.Format("Could not determine {0} type from '{1}'.", nameof(SoundStream), path));
		}
		#endregion
	}
}
