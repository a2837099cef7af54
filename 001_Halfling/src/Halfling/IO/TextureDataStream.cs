/*
 * Exposes the low bits of each channel of an uncompressed TextureData as a readable, writable,
 * seekable byte stream. Pixels are walked row by row, and each gives RBits bits of R, then G, B
 * and A, packed into bytes from the lowest bit up. The first four packed bytes hold the stream
 * length, most significant first, and GetByte and SetByte reach them as positions -4 to -1, so
 * stream byte 0 follows them. Reads and writes go straight to the pixels, so Flush has nothing to
 * do.
 */
using System;
using System.IO;
using Halfling.Graphics;

namespace Halfling.IO
{
	public partial class TextureDataStream : Stream
	{
		#region Constuctors

		/// <summary>
		/// Passing false for setZeroLength keeps whatever length the pixels already hold, which
		/// lets an earlier stream be read back. Passing true writes a zero length.
		/// </summary>
		public TextureDataStream(TextureData data, bool setZeroLength, int rBits = 2, int gBits = 2, int bBits = 2, int aBits = 0)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (data.Format != TextureFormat.Uncompressed)
				throw new ArgumentException("The specified TextureData object must not be compressed.");
			if (rBits < 0)
				throw new ArgumentOutOfRangeException("rBits", "rBits parameter must not be negative.");
			if (gBits < 0)
				throw new ArgumentOutOfRangeException("gBits", "gBits parameter must not be negative.");
			if (bBits < 0)
				throw new ArgumentOutOfRangeException("bBits", "bBits parameter must not be negative.");
			if (aBits < 0)
				throw new ArgumentOutOfRangeException("aBits", "aBits parameter must not be negative.");

			RBits = rBits;
			GBits = gBits;
			BBits = bBits;
			ABits = aBits;
			_data = data;

			// These checks use the properties assigned just above, so the assignments must come
			// first.
			if (BitsPerPixel < 1)
				throw new ArgumentException("The number of bits used per pixel must be at least one.");
			if (MaxLength <= 0)
				throw new ArgumentException("The specified TextureData isn't large enough to store even a single byte.", "data");

			if (setZeroLength)
				SetLength(0);
		}

		#endregion
		#region Properties

		public int BitsPerPixel => RBits + GBits + BBits + ABits;
		public override bool CanRead => true;
		public override bool CanSeek => true;
		public override bool CanWrite => true;
		public override long Length => GetByte(-1) | (GetByte(-2) << 8) | (GetByte(-3) << 16) | (GetByte(-4) << 24);
		/// <summary>
		/// Pixel count times bits per pixel, in whole bytes, minus the four length bytes. For
		/// example, a 16x16 texture at 2+2+2+0 bits gives 256*6/8-4 = 188.
		/// </summary>
		public long MaxLength => (_data.PixelSize.X * _data.PixelSize.Y * BitsPerPixel / 8) - 4;

		public override long Position
		{
			get { return _position; }
			set
			{
				// Position may equal Length, which is the append point, but no further. Seek
				// relies on this check for its bounds.
				if (value < 0 || value > Length)
					throw new ArgumentOutOfRangeException("value");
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
				throw new ArgumentOutOfRangeException("value");

			SetByte(-1, (byte)(value & 0x000000FF));
			SetByte(-2, (byte)((value & 0x0000FF00) >> 8));
			SetByte(-3, (byte)((value & 0x00FF0000) >> 16));
			SetByte(-4, (byte)((value & 0xFF000000) >> 24));
			// When the stream shrinks, the position is pulled back so it never passes the new end.
			if (_position > value)
				_position = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Clamps count to the bytes left, so a read at the end returns 0.
			count = (int)Mathx.Min(count, Length - Position);
			for (int i = 0; i < count; i++)
				buffer[i + offset] = (byte)ReadByte();
			return count;
		}

		public override int ReadByte()
		{
			int pos = (int)Position;
			if (pos == Length)
				return -1;
			Position = pos + 1;
			return GetByte(pos);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			for (int i = 0; i < count; i++)
				WriteByte(buffer[i + offset]);
		}

		public override void WriteByte(byte value)
		{
			int pos = (int)Position;
			int length = (int)Length;
			// Writing at the end first grows the stored length by one. Overwriting inside the
			// stream leaves the length unchanged.
			if (pos == length)
			{
				if (length >= MaxLength)
					throw new InvalidOperationException("Maximum stream length reached.");
				SetLength(length + 1);
			}
			Position = pos + 1;
			SetByte(pos, value);
		}

		#endregion
		#region Public static members

		/// <summary>
		/// Uses the same formula as MaxLength, so it can be called before a TextureData exists. It
		/// does no argument checks.
		/// </summary>
		public static long GetMaxLengthForPixelSize(int width, int height, int rBits = 2, int gBits = 2, int bBits = 2, int aBits = 0)
		{
			int bitsPerPixel = rBits + gBits + bBits + aBits;
			return ((width * height * bitsPerPixel / 8) - 4);
		}

		#endregion
		#region Private helpers

		private byte GetByte(int pos)
		{
			pos += 4;
			if (pos < 0)
				throw new ArgumentOutOfRangeException("pos");
			if (pos >= MaxLength + 4)
				throw new ArgumentOutOfRangeException("pos");

			// Converts the shifted byte index to a bit offset, then to a pixel and a bit within
			// it. The four size values become the channel bits still unused in that first pixel.
			// For example, at 2+2+2+0 bits, internal byte 1 is bit 8, which is pixel 1, bit 2. R
			// is used up (rSize 0), so the byte takes G and B of pixel 1, then R and G of pixel 2.
			int gPos = pos * 8;
			int pixelIndex = gPos / BitsPerPixel;
			int bitIndex = gPos % BitsPerPixel;
			int rSize = RBits - Mathx.Min(RBits, bitIndex); bitIndex -= RBits - rSize;
			int gSize = GBits - Mathx.Min(GBits, bitIndex); bitIndex -= GBits - gSize;
			int bSize = BBits - Mathx.Min(BBits, bitIndex); bitIndex -= BBits - bSize;
			int aSize = ABits - Mathx.Min(ABits, bitIndex);
			int remaining = 8;
			byte result = 0;
			// Each pass takes what it can from one pixel, then moves on with full channel sizes.
			// Channel bits are taken from bit RBits - rSize upward, so only the low RBits bits of
			// a channel are ever used.
			while (remaining > 0)
			{
				IntColor col = _data[pixelIndex % _data.PixelSize.X, pixelIndex / _data.PixelSize.X];

				int amount = Mathx.Min(remaining, rSize);
				result = CopyBitRange(col.R, RBits - rSize, result, 8 - remaining, amount);
				remaining -= amount;

				amount = Mathx.Min(remaining, gSize);
				result = CopyBitRange(col.G, GBits - gSize, result, 8 - remaining, amount);
				remaining -= amount;

				amount = Mathx.Min(remaining, bSize);
				result = CopyBitRange(col.B, BBits - bSize, result, 8 - remaining, amount);
				remaining -= amount;

				amount = Mathx.Min(remaining, aSize);
				result = CopyBitRange(col.A, ABits - aSize, result, 8 - remaining, amount);
				remaining -= amount;

				pixelIndex++;
				rSize = RBits;
				gSize = GBits;
				bSize = BBits;
				aSize = ABits;
			}
			return result;
		}

		private void SetByte(int pos, byte val)
		{
			pos += 4;
			if (pos < 0)
				throw new ArgumentOutOfRangeException("pos");
			if (pos >= MaxLength + 4)
				throw new ArgumentOutOfRangeException("pos");

			// Maps the position to a pixel and bit exactly as GetByte does.
			int gPos = pos * 8;
			int pixelIndex = gPos / BitsPerPixel;
			int bitIndex = gPos % BitsPerPixel;
			int rSize = RBits - Mathx.Min(RBits, bitIndex); bitIndex -= RBits - rSize;
			int gSize = GBits - Mathx.Min(GBits, bitIndex); bitIndex -= GBits - gSize;
			int bSize = BBits - Mathx.Min(BBits, bitIndex); bitIndex -= BBits - bSize;
			int aSize = ABits - Mathx.Min(ABits, bitIndex);
			int remaining = 8;
			while (remaining > 0)
			{
				int x = pixelIndex % _data.PixelSize.X;
				int y = pixelIndex / _data.PixelSize.X;
				// Each touched pixel is read, only the low channel bits in range are replaced, and
				// the pixel is written back. The upper bits of every channel therefore keep their
				// colour.
				var col = _data[x, y];
				byte r = col.R;
				byte g = col.G;
				byte b = col.B;
				byte a = col.A;

				int amount = Mathx.Min(remaining, rSize);
				r = CopyBitRange(val, 8 - remaining, r, RBits - rSize, amount);
				remaining -= amount;

				amount = Mathx.Min(remaining, gSize);
				g = CopyBitRange(val, 8 - remaining, g, GBits - gSize, amount);
				remaining -= amount;

				amount = Mathx.Min(remaining, bSize);
				b = CopyBitRange(val, 8 - remaining, b, BBits - bSize, amount);
				remaining -= amount;

				amount = Mathx.Min(remaining, aSize);
				a = CopyBitRange(val, 8 - remaining, a, ABits - aSize, amount);
				remaining -= amount;

				_data[x, y] = new IntColor(r, g, b, a);

				pixelIndex++;
				rSize = RBits;
				gSize = GBits;
				bSize = BBits;
				aSize = ABits;
			}
		}

		private static byte CopyBitRange(byte source, int sourceIndex, byte dest, int destIndex, int count)
		{
			// The mask covers bits destIndex through destIndex+count-1, and source is shifted so
			// its bit sourceIndex lands on destIndex. For example, sourceIndex 0, destIndex 6 and
			// count 2 give mask 0xC0 and move source bits 0-1 to bits 6-7.
			int copyMask = (((1 << (destIndex + count)) - 1) - ((1 << destIndex) - 1));
			if (sourceIndex > destIndex)
				source >>= (sourceIndex - destIndex);
			else
				source <<= (destIndex - sourceIndex);
			return (byte)((dest & ~copyMask) | (source & copyMask));
		}

		#endregion
	}
}
