// Tests of engine-layer rules that the game relies on: data hidden in texture pixels (ship designs), the key-repeat
// timer, and the point transforms of Matrix.
using System;
using System.IO;
using System.Text;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.Timing;
using Xunit;

namespace Halfling.Tests.Application
{
	/// <summary>
	/// Each test builds its own texture, stream, repeater or matrix, so no test depends on
	/// another's state or on the order they run in.
	/// </summary>
	public class EngineLayerTests
	{
		#region TextureDataStream

		[Fact]
		public void TextureDataStreamHidesBytesInThePixelsAndReadsThemBack()
		{
			// Red and green follow the pixel's x and y (0 to 248 in steps of 8), blue is 200 and
			// alpha 255, so a hidden byte that touched any bit above the lowest two would show up
			// as a wrong channel value below.
			var data = new TextureData(32, 32);
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++)
					data[x, y] = new IntColor((byte)(x * 8), (byte)(y * 8), 200, 255);
			// The payload is plain UTF-8 text, the same kind of data a ship design carries.
			byte[] text = Encoding.UTF8.GetBytes("Part { ID = cockpit }");

			// The test passes true to write and false to read; the writer is disposed before the
			// reader opens the same pixels.
			using (var writer = new TextureDataStream(data, true))
				writer.Write(text, 0, text.Length);

			// Only the two low bits of red, green and blue change: the picture stays the picture.
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++)
				{
					IntColor c = data[x, y];
					// Shifting right by two drops the two low bits, so the assertion compares only
					// the part the stream must leave alone; for x = 5 the red 40 must still give
					// 10.
					Assert.Equal(x * 8 >> 2, c.R >> 2);
					Assert.Equal(y * 8 >> 2, c.G >> 2);
					Assert.Equal(200 >> 2, c.B >> 2);
					Assert.Equal(255, c.A);
				}

			using (var reader = new TextureDataStream(data, false))
			{
				// A fresh reader over the same pixels knows how many bytes were written, so the
				// length travels inside the texture with the data.
				Assert.Equal(text.Length, reader.Length);
				var read = new byte[reader.Length];
				Assert.Equal(read.Length, reader.Read(read, 0, read.Length));
				Assert.Equal(text, read);
				// At the end of the data ReadByte returns -1, as the Stream contract requires.
				Assert.Equal(-1, reader.ReadByte());
			}
		}

		[Fact]
		public void TextureDataStreamRefusesTooSmallTexturesAndWritesPastItsCapacity()
		{
			// A 2 by 2 texture is refused at construction, before any byte is written.
			Assert.Throws<ArgumentException>(() => new TextureDataStream(new TextureData(2, 2), true));

			var data = new TextureData(4, 4);
			// Capacity depends only on the pixel size, so it can be asked for before a stream
			// exists and must match the stream's own MaxLength.
			long max = TextureDataStream.GetMaxLengthForPixelSize(4, 4);
			using (var stream = new TextureDataStream(data, true))
			{
				Assert.Equal(max, stream.MaxLength);
				for (int i = 0; i < max; i++)
					stream.WriteByte((byte)i);
				// Writing one byte past capacity throws InvalidOperationException, while seeking
				// past it throws ArgumentOutOfRangeException: the two cases fail differently.
				Assert.Throws<InvalidOperationException>(() => stream.WriteByte(0));
				Assert.Throws<ArgumentOutOfRangeException>(() => stream.Position = max + 1);
			}
		}

		[Fact]
		public void TextureDataStreamShrunkBelowItsPositionReadsNothingAndAppendsAtTheEnd()
		{
			using (var stream = new TextureDataStream(new TextureData(32, 32), true))
			{
				stream.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6);
				// Shrinking to 2 while the position is 6 pulls the position back to the new end,
				// so the next read finds no data and the next write lands at index 2, making the
				// length 3.
				stream.SetLength(2);
				Assert.Equal(2, stream.Position);
				Assert.Equal(0, stream.Read(new byte[4], 0, 4));
				stream.WriteByte(9);
				Assert.Equal(3, stream.Length);
			}
		}

		[Fact]
		public void MipmapsMadeWithoutAlphaWeightingKeepTheAlpha()
		{
			var data = new TextureData(4, 4);
			data.Clear(new IntColor(200, 100, 50, 255));
			// A 4 by 4 texture gives levels of 4x4, 2x2 and 1x1, hence three mip levels; with
			// false the averaged alpha must stay 255 on each smaller level.
			data.CreateMipmaps(0, false);
			Assert.Equal(3, data.MipLevels);
			Assert.Equal(255, data[0, 0, 1].A);
			Assert.Equal(255, data[0, 0, 2].A);
		}

		#endregion

		#region Repeater

		[Fact]
		public void RepeaterWaitsTheInitialIntervalThenTheRepeatInterval()
		{
			// The repeater is given 0.5 as the initial wait and 0.1 as the repeat interval.
			var repeater = new Repeater(0.5, 0.1);

			Assert.False(repeater.Tick(10.0));  // first tick only starts it
			Assert.False(repeater.Tick(10.4));
			// Started at 10.0, the tick at 10.4 is only 0.4 in; 10.5 reaches the 0.5 initial wait.
			// The next fire is due 0.1 later, so 10.55 is early and 10.6 fires.
			Assert.True(repeater.Tick(10.5));
			Assert.False(repeater.Tick(10.55));
			Assert.True(repeater.Tick(10.6));

			repeater.Reset();
			Assert.False(repeater.Tick(20.0));
			Assert.False(repeater.Tick(20.1));  // after a reset the initial interval applies again
			Assert.True(repeater.Tick(20.5));
		}

		#endregion

		#region Matrix

		[Fact]
		public void MatrixTransformationScalesThenRotatesThenTranslatesAndProductAppliesTheRightOneFirst()
		{
			// Scale 2, a quarter turn about z and a shift of 10 on x: (1, 0) scales to (2, 0),
			// rotates to (0, ±2) and moves to (10, ±2); Abs makes the check independent of the
			// rotation's sign.
			Matrix.Transformation(new Vector3D(2, 2, 1), new Vector3D(0, 0, (float)(Math.PI / 2)), new Vector3D(10, 0, 0), out Matrix m);
			Vector2D p = m.TransformPoint(new Vector2D(1, 0));
			Assert.Equal(10f, p.X, 4);
			Assert.Equal(2f, Math.Abs(p.Y), 4);

			Matrix parent = Matrix.Translation(5, 5, 0);
			Matrix child = Matrix.Scaling(3, 3, 1);
			// The right operand applies first: (1, 1) scales by 3 to (3, 3), then the translation
			// by 5 gives (8, 8).
			Vector2D q = Matrix.Product(parent, child).TransformPoint(new Vector2D(1, 1));
			Assert.Equal(new Vector2D(8, 8), q);

			// An offset ignores the translation.
			Assert.Equal(new Vector2D(1, 1), parent.TransformOffset(new Vector2D(1, 1)));
			// Under a pure translation the rectangle's corner moves from (0, 0) to (5, 5) while
			// its size of 2 by 3 is kept.
			Rect r = parent.TransformRect(new Rect(0, 0, 2, 3));
			Assert.Equal(new Rect(5, 5, 2, 3), r);
		}

		#endregion
	}
}
