/*
 * Tests BitmapStream, which stores a byte stream in the low two bits of each pixel's red, green
 * and blue channels, together with a stored length. A stream opened over a bitmap with true is
 * written; one opened with only the bitmap reads back what was stored. The tests round-trip
 * gzip-compressed text, check the capacity limit and check that a bitmap with nothing stored is
 * refused.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using Halfling.IO;
using Xunit;

namespace Halfling.Tests.IO
{
	public class BitmapStreamTests
	{
		[Fact]
		public void ShipDesignTextHiddenInPixelsReadsBackAsTheGameSavesAndLoadsIt()
		{
			const string text = "Parts\n[\n\t{ ID = \"cosmoteer.corridor\"; Location = [0, 0] }\n]\n";
			using (var bmp = new Bitmap(64, 64))
			{
				for (int y = 0; y < 64; y++)
					for (int x = 0; x < 64; x++)
						bmp.SetPixel(x, y, Color.FromArgb(255, 200, 100, 50));

				// as Ship.SaveBlueprintsToBitmap: a new stream, gzip, text
				using (var stream = new BitmapStream(bmp, true))
				using (var gz = new GZipStream(stream, CompressionMode.Compress, true))
				using (var writer = new StreamWriter(gz))
					writer.Write(text);

				// the picture changes only in the low 2 bits of each channel
				Color px = bmp.GetPixel(0, 0);
				// Shifting off the low 2 bits compares only the untouched high 6 bits; alpha stays
				// 255, as it holds no data.
				Assert.Equal(200 >> 2, px.R >> 2);
				Assert.Equal(100 >> 2, px.G >> 2);
				Assert.Equal(50 >> 2, px.B >> 2);
				Assert.Equal(255, px.A);

				// as Ship.Load(Bitmap, ...): read the stored stream back
				using (var stream = new BitmapStream(bmp))
				using (var gz = new GZipStream(stream, CompressionMode.Decompress, true))
				using (var reader = new StreamReader(gz))
					Assert.Equal(text, reader.ReadToEnd());
			}
		}

		[Fact]
		public void WritingPastTheBitmapsCapacityThrows()
		{
			using (var bmp = new Bitmap(4, 4))
			using (var stream = new BitmapStream(bmp, true))
			{
				// 16 pixels * 6 bits = 12 bytes, 4 of which hold the length
				Assert.Equal(8, stream.MaxLength);
				stream.Write(new byte[8], 0, 8);
				// The ninth byte is past the capacity.
				Assert.Throws<InvalidOperationException>(() => stream.WriteByte(1));
			}
		}

		[Fact]
		public void APictureWithNoStoredStreamIsRejected()
		{
			using (var bmp = new Bitmap(8, 8))
			{
				for (int y = 0; y < 8; y++)
					for (int x = 0; x < 8; x++)
						bmp.SetPixel(x, y, Color.White);
				// An all-white picture holds no stored stream, so opening it for reading throws.
				Assert.Throws<InvalidDataException>(() => new BitmapStream(bmp));
			}
		}
	}
}
