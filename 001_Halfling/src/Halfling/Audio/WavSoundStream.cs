using System;
using System.IO;
using NAudio.Wave;

namespace Halfling.Audio
{
	public sealed partial class WavSoundStream : SoundStream
	{
		public override long Length
		{
			get
			{
				return _reader.Length;
			}
		}

		public override long Position
		{
			get
			{
				return _reader.Position;
			}
			set
			{
				_reader.Position = (value / BytesPerBlock) * BytesPerBlock;
			}
		}

		public override int ChannelCount
		{
			get
			{
				return _reader.WaveFormat.Channels;
			}
		}

		public override int Frequency
		{
			get
			{
				return _reader.WaveFormat.SampleRate;
			}
		}

		public override int BytesPerSample
		{
			get
			{
				return _reader.WaveFormat.BitsPerSample / 8;
			}
		}

		public override SoundStreamEncoding Encoding
		{
			get
			{
				switch(_reader.WaveFormat.Encoding)
				{
				case WaveFormatEncoding.Pcm: return SoundStreamEncoding.Pcm;
				case WaveFormatEncoding.IeeeFloat: return SoundStreamEncoding.Float;
				default: throw new NotSupportedException($"WAV file encoding '{_reader.WaveFormat.Encoding}' is not supported.");
				}
			}
		}

		/// <summary>
		///   Constructs a WavSoundStream from the given input data stream.
		/// </summary>
		/// <exception cref="ArgumentNullException">Stream is null.</exception>
		/// <exception cref="FormatException">Stream does not start with valid Riff/Wave header.</exception>
		public WavSoundStream(Stream stream, bool closeStreamOnDispose)
		{
			if(stream == null) { throw new ArgumentNullException(nameof(stream)); }

			_stream = stream;
			_closeStreamOnDispose = closeStreamOnDispose;
			_reader = new WaveFileReader(stream);
		}

		/// <summary>
		///   Constructs a WavSoundStream from the given file path.
		/// </summary>
		/// <exception cref="ArgumentNullException">Path is null.</exception>
		/// <exception cref="FormatException">File does not start with valid Riff/Wave header.</exception>
		public WavSoundStream(string path)
		{
			if(path == null) { throw new ArgumentNullException(nameof(path)); }

			_reader = new WaveFileReader(path);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				_reader.Dispose();
				if(_closeStreamOnDispose) { _stream.Close(); }
			}

			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _reader.Read(buffer, offset, count);
		}
	}
}
