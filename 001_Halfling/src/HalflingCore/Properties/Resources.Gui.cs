/*
 * Draws the GUI icons with System.Drawing each time a property is read, so every read renders and
 * PNG-encodes a new array. Each property passes a drawing callback to DrawIcon, which supplies a
 * cleared, antialiased 16x16 canvas and does the encoding.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace HalflingCore.Properties
{
	// The images of Halfling.Gui.DefaultResources (arrows, check and radio marks), drawn here: 16x16 white marks
	// on a transparent background, encoded as PNG.
	internal static partial class Resources
	{
		#region Properties

		/// <summary>
		/// The tip is at (4,8) and the base runs along x = 11 from y = 2 to y = 14. The other three
		/// arrows are the same triangle mirrored or turned.
		/// </summary>
		internal static byte[] ArrowLeft => DrawIcon(g => g.FillPolygon(Brushes.White, new[] { new PointF(4f, 8f), new PointF(11f, 2f), new PointF(11f, 14f) }));

		internal static byte[] ArrowRight => DrawIcon(g => g.FillPolygon(Brushes.White, new[] { new PointF(12f, 8f), new PointF(5f, 2f), new PointF(5f, 14f) }));

		internal static byte[] ArrowUp => DrawIcon(g => g.FillPolygon(Brushes.White, new[] { new PointF(8f, 4f), new PointF(2f, 11f), new PointF(14f, 11f) }));

		internal static byte[] ArrowDown => DrawIcon(g => g.FillPolygon(Brushes.White, new[] { new PointF(8f, 12f), new PointF(2f, 5f), new PointF(14f, 5f) }));

		internal static byte[] CheckEmpty => DrawIcon(DrawBox);

		internal static byte[] CheckFull => DrawIcon(g =>
		{
			DrawBox(g);
			using (var pen = new Pen(Color.White, 2f))
				g.DrawLines(pen, new[] { new PointF(4f, 8f), new PointF(7f, 11f), new PointF(12f, 4f) });
		});

		internal static byte[] RadioEmpty => DrawIcon(DrawCircle);

		internal static byte[] RadioFull => DrawIcon(g =>
		{
			DrawCircle(g);
			g.FillEllipse(Brushes.White, 5f, 5f, 6f, 6f);
		});

		#endregion

		#region Methods

		private static void DrawBox(Graphics g)
		{
			// The outline starts at (1,1) and is 13 pixels wide, which leaves about a pixel of
			// margin on the 16-pixel canvas. DrawCircle uses the same box.
			using (var pen = new Pen(Color.White, 1f))
				g.DrawRectangle(pen, 1, 1, 13, 13);
		}

		private static void DrawCircle(Graphics g)
		{
			using (var pen = new Pen(Color.White, 1f))
				g.DrawEllipse(pen, 1, 1, 13, 13);
		}

		private static byte[] DrawIcon(Action<Graphics> draw)
		{
			using (var bmp = new Bitmap(16, 16, PixelFormat.Format32bppArgb))
			{
				// The Graphics is disposed before Save, so all drawing is finished when the bitmap
				// is encoded.
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Transparent);
					g.SmoothingMode = SmoothingMode.AntiAlias;
					draw(g);
				}
				using (var stream = new MemoryStream())
				{
					bmp.Save(stream, ImageFormat.Png);
					return stream.ToArray();
				}
			}
		}

		#endregion
	}
}
