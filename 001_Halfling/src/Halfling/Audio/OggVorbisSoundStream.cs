using System;
using System.IO;
using NVorbis;

namespace Halfling.Audio
{
	/// <summary>
	///   Represents a .ogg file.
	/// </summary>
	public sealed partial class OggVorbisSoundStream : SoundStream
	{
		public override long Length
		{
			get
			{
				return _reader.TotalSamples * BytesPerBlock;
			}
		}

		public override long Position
		{
			get
			{
				return _reader.DecodedPosition * BytesPerBlock;
			}
			set
			{
				if(value < 0 || value >= Length) { throw new ArgumentOutOfRangeException(nameof(value), $"Setting position of {nameof(OggVorbisSoundStream)} to {value}. Length is {Length}."); }
				_reader.DecodedPosition = value / BytesPerBlock;
			}
		}

		public override int ChannelCount
		{
			get
			{
				return _reader.Channels;
			}
		}

		public override int Frequency
		{
			get
			{
				return _reader.SampleRate;
			}
		}

		public override int BytesPerSample
		{
			get
			{
				return 2;
			}
		}

		public override SoundStreamEncoding Encoding
		{
			get
			{
				return SoundStreamEncoding.Pcm;
			}
		}

		/// <summary>
		///   Constructs an OggVorbisSoundStream from the given input data stream.
		/// </summary>
		/// <exception cref="ArgumentNullException">Stream is null.</exception>
		public OggVorbisSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			_floatBuf = new float[FLOAT_BUF_LENGTH];
			if(stream == null) { throw new ArgumentNullException(nameof(stream)); }
			_reader = new VorbisReader(stream, closeStreamOnDispose);
		}

		/// <summary>
		///   Constructs an OggVorbisSoundStream from the given file path.
		/// </summary>
		/// <exception cref="ArgumentNullException">Path is null.</exception>
		public OggVorbisSoundStream(string path)
		{
			_floatBuf = new float[FLOAT_BUF_LENGTH];
			if(path == null) { throw new ArgumentNullException(nameof(path)); }
			_reader = new VorbisReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				_reader.Dispose();
			}

			base.Dispose(disposing);
		}

		unsafe public override int Read(byte[] buffer, int offset, int count)
		{
			// Clamp the count to make sure we don't overflow our _floatBuf.
			int samplesToRead = Mathx.Min(count / BytesPerSample, FLOAT_BUF_LENGTH);

			// Read the floats.
			samplesToRead = _reader.ReadSamples(_floatBuf, 0, samplesToRead);

			// Convert from floats to shorts and write to output buffer.
			fixed(byte* ptr = buffer)
			{
				short* shortPtr = (short*)(ptr + offset);
				for(var i = 0; i < samplesToRead; ++ i)
				{
					Int32 f = (Int32)(_floatBuf[i] * short.MaxValue);
					shortPtr[i] = (short)Mathx.Clamp(f, short.MinValue, short.MaxValue);
				}
			}
			
			return samplesToRead * BytesPerSample;
		}
	}
}
