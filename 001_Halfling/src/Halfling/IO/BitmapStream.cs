using System;
using System.Drawing;
using System.IO;

namespace Halfling.IO
{
	/// <summary>
	/// A stream stored in the low bits of the pixels of a <see cref="Bitmap"/> (the bitmap stays visually the same),
	/// e.g. a ship design's ObjectText hidden in its *.ship.png. The first 4 bytes hold the stream length.
	/// The layout is the one of <see cref="TextureDataStream"/>, over a <see cref="Bitmap"/> instead of a TextureData.
	/// </summary>
	public class BitmapStream : Stream
	{
		#region Fields

		private readonly Bitmap _bmp;
		private long _position;

		#endregion
		#region Constructors

		/// <summary>
		/// Creates a stream over the pixels of <paramref name="bmp"/>.
		/// </summary>
		/// <param name="bmp">The bitmap whose pixels hold the stream.</param>
		/// <param name="setZeroLength">Whether to start a new, empty stream (for writing) instead of reading the one stored.</param>
		/// <param name="rBits">The number of low bits of each pixel's red channel that hold stream data.</param>
		/// <param name="gBits">The number of low bits of each pixel's green channel that hold stream data.</param>
		/// <param name="bBits">The number of low bits of each pixel's blue channel that hold stream data.</param>
		/// <param name="aBits">The number of low bits of each pixel's alpha channel that hold stream data.</param>
		public BitmapStream(Bitmap bmp, bool setZeroLength = false, int rBits = 2, int gBits = 2, int bBits = 2, int aBits = 0)
		{
			if (bmp == null)
				throw new ArgumentNullException(nameof(bmp));
			if (rBits < 0 || rBits > 8)
				throw new ArgumentOutOfRangeException(nameof(rBits), "rBits must be from 0 to 8.");
			if (gBits < 0 || gBits > 8)
				throw new ArgumentOutOfRangeException(nameof(gBits), "gBits must be from 0 to 8.");
			if (bBits < 0 || bBits > 8)
				throw new ArgumentOutOfRangeException(nameof(bBits), "bBits must be from 0 to 8.");
			if (aBits < 0 || aBits > 8)
				throw new ArgumentOutOfRangeException(nameof(aBits), "aBits must be from 0 to 8.");

			_bmp = bmp;
			RBits = rBits;
			GBits = gBits;
			BBits = bBits;
			ABits = aBits;

			if (BitsPerPixel < 1)
				throw new ArgumentException("The number of bits used per pixel must be at least one.");
			if (MaxLength <= 0)
				throw new ArgumentException("The bitmap isn't large enough to store even a single byte.", nameof(bmp));

			if (setZeroLength)
				SetLength(0);
			else if (Length > MaxLength)
				throw new InvalidDataException("The bitmap holds no stream (its stored length is out of range).");
		}

		#endregion
		#region Properties

		/// <summary>Gets the number of low bits of each pixel's red channel that hold stream data.</summary>
		public int RBits { get; private set; }
		/// <summary>Gets the number of low bits of each pixel's green channel that hold stream data.</summary>
		public int GBits { get; private set; }
		/// <summary>Gets the number of low bits of each pixel's blue channel that hold stream data.</summary>
		public int BBits { get; private set; }
		/// <summary>Gets the number of low bits of each pixel's alpha channel that hold stream data.</summary>
		public int ABits { get; private set; }

		/// <summary>Gets the number of bits of stream data each pixel holds.</summary>
		public int BitsPerPixel => RBits + GBits + BBits + ABits;
		/// <summary>Gets the largest length the stream can have in this bitmap.</summary>
		public long MaxLength => ((long)_bmp.Width * _bmp.Height * BitsPerPixel / 8) - 4;

		public override bool CanRead => true;
		public override bool CanSeek => true;
		public override bool CanWrite => true;
		public override long Length => GetByte(-4) | (GetByte(-3) << 8) | (GetByte(-2) << 16) | ((long)GetByte(-1) << 24);

		public override long Position
		{
			get { return _position; }
			set
			{
				if (value < 0 || value > Length)
					throw new ArgumentOutOfRangeException(nameof(value));
				_position = value;
			}
		}

		#endregion
		#region Public members

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					Position = offset;
					break;
				case SeekOrigin.Current:
					Position += offset;
					break;
				case SeekOrigin.End:
					Position = Length + offset;
					break;
			}
			return Position;
		}

		public override void SetLength(long value)
		{
			if (value < 0 || value > MaxLength)
				throw new ArgumentOutOfRangeException(nameof(value));

			SetByte(-4, (byte)(value & 0xFF));
			SetByte(-3, (byte)((value >> 8) & 0xFF));
			SetByte(-2, (byte)((value >> 16) & 0xFF));
			SetByte(-1, (byte)((value >> 24) & 0xFF));
			if (_position > value)
				_position = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			long length = Length;
			count = (int)Math.Min(count, length - _position);
			for (int i = 0; i < count; i++)
				buffer[offset + i] = GetByte((int)_position++);
			return Math.Max(count, 0);
		}

		public override int ReadByte()
		{
			if (_position >= Length)
				return -1;
			return GetByte((int)_position++);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			for (int i = 0; i < count; i++)
				WriteByte(buffer[offset + i]);
		}

		public override void WriteByte(byte value)
		{
			long length = Length;
			if (_position == length)
			{
				if (length >= MaxLength)
					throw new InvalidOperationException("Maximum stream length reached: the bitmap is too small.");
				SetLength(length + 1);
			}
			SetByte((int)_position++, value);
		}

		#endregion
		#region Private helpers

		// pos is the byte index in the stream; -4..-1 are the length bytes stored before it.
		private byte GetByte(int pos)
		{
			int bit = (pos + 4) * 8;
			byte result = 0;
			for (int i = 0; i < 8; i++, bit++)
			{
				int pixel = bit / BitsPerPixel;
				int channelBit = bit % BitsPerPixel;
				Color col = _bmp.GetPixel(pixel % _bmp.Width, pixel / _bmp.Width);
				byte channel;
				if (channelBit < RBits)
					channel = col.R;
				else if ((channelBit -= RBits) < GBits)
					channel = col.G;
				else if ((channelBit -= GBits) < BBits)
					channel = col.B;
				else
				{
					channelBit -= BBits;
					channel = col.A;
				}
				if ((channel & (1 << channelBit)) != 0)
					result |= (byte)(1 << i);
			}
			return result;
		}

		private void SetByte(int pos, byte value)
		{
			int bit = (pos + 4) * 8;
			for (int i = 0; i < 8; i++, bit++)
			{
				int pixel = bit / BitsPerPixel;
				int channelBit = bit % BitsPerPixel;
				int x = pixel % _bmp.Width;
				int y = pixel / _bmp.Width;
				Color col = _bmp.GetPixel(x, y);
				int r = col.R, g = col.G, b = col.B, a = col.A;
				int mask;
				bool set = (value & (1 << i)) != 0;
				if (channelBit < RBits)
				{
					mask = 1 << channelBit;
					r = set ? (r | mask) : (r & ~mask);
				}
				else if ((channelBit -= RBits) < GBits)
				{
					mask = 1 << channelBit;
					g = set ? (g | mask) : (g & ~mask);
				}
				else if ((channelBit -= GBits) < BBits)
				{
					mask = 1 << channelBit;
					b = set ? (b | mask) : (b & ~mask);
				}
				else
				{
					mask = 1 << (channelBit - BBits);
					a = set ? (a | mask) : (a & ~mask);
				}
				_bmp.SetPixel(x, y, Color.FromArgb(a, r, g, b));
			}
		}

		#endregion
	}
}
