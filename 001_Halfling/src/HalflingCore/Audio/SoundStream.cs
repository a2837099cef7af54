using System;
using System.IO;
using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	/// Represents a (possibly compressed) data stream which can be interpreted as sound data that is ready to be played.
	/// </summary>
	/// <remarks>
	/// <para>A SoundStream can be interpreted as a stream of blocks of sound data. Compressed formats will decode this
	/// data in the calls to <see cref="SoundStream.Read"/>, returning the sample data uncompressed.</para>
	/// </remarks>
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
		/// Gets the number of <i>samples</i> in the sound stream.
		/// </summary>
		public int SampleCount { get { return (int)Length / BytesPerSample; } }

		/// <summary>
		/// Gets the number of bytes per block.
		/// </summary>
		public int BytesPerBlock { get { return ChannelCount * BytesPerSample; } }

		/// <summary>
		/// Gets the number of <i>blocks</i> (# samples / # channels) in the sound stream.
		/// </summary>
		public int BlockCount { get { return (int)Length / BytesPerBlock; } }

		/// <summary>
		/// Gets the <see cref="Time"/> duration of the sound stream.
		/// </summary>
		public Time Duration { get { return (Time)((float)BlockCount / (float)Frequency); } }

		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public sealed override void Flush()
		{
			throw new NotSupportedException();
		}

		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public sealed override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public sealed override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
		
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
				throw new NotSupportedException($"Unknown {nameof(SeekOrigin)} '{origin}'.");
			}

			return Position;
		}

		/// <summary>
		/// Opens a <see cref="SoundStream"/> from the given file path. Supported file extensions are .wav, .ogg and .mp3.
		/// </summary>
		public static SoundStream FromFile(string path)
		{
			if (path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) return new WavSoundStream(path);
			if (path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase)) return new OggVorbisSoundStream(path);
			if (path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)) return new Mp3SoundStream(path);
			throw new NotSupportedException("Could not determine " + nameof(SoundStream) + " type from '" + path + "'.");
		}

		protected SoundStream()
		{ }
	}
}
